/*
 * Defines the Brochure type, which holds no state and whose constructor and Show method take no
 * action.
 */
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using UnityEngine.UI;
using Lorsavo.MagicLens.Core.Async;
using UnityEngine.Networking;
using Lorsavo.MagicLens.Experience.ObjectFader;

namespace Lorsavo.MagicLens.MLC
{
    public class Brochure
    {

        public Brochure()
        {
        }

        public void Show()
        {

        }

    }
}
