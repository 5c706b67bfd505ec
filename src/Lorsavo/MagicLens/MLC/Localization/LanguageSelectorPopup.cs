/*
 * A thin wrapper that forwards Initialize and Show to its controller; Controller must be assigned
 * before either call.
 */
using Lorsavo.MagicLens.Core.Localization;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Localization
{           
    public class LanguageSelectorPopup
    {
        public LanguageSelectorPopup()
        {            
        }

        public LanguageSelectorPopupController Controller
        {
            get; set;
        }

        public void Initialize(MagicLensApp magicLensApp)
        {
            Controller.Initialize(magicLensApp);
        }

        public void Show()
        {
            Controller.Show();
        }
    }
}
