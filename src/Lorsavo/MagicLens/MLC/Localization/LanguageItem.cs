/*
 * Holds serialized references to a language entry's button, label and icon, and exposes them
 * read-only without adding any behavior.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Localization
{
    public class LanguageItem : MonoBehaviour
    {        
        [SerializeField]
        private Button button = null;

        [SerializeField]
        private Text label = null;

        [SerializeField]
        private Image icon = null;

        public Text Label
        {
            get
            {
                return label;
            }
        }
        public Image Icon
        {
            get
            {
                return icon;
            }
        }

        public Button Button
        {
            get
            {
                return button;
            }
        }        
    }
}
