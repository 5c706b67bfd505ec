using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using UnityEngine.UI;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.Repository.Experience;
using Lorsavo.MagicLens.Core.Bootup;
using Lorsavo.MagicLens.Core.Repository.Services;
using UnityEngine.Networking;
using Lorsavo.MagicLens.Core.Repository.AssetBundles;
using static Lorsavo.MagicLens.Core.Repository.AssetBundles.Util.Constants;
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
