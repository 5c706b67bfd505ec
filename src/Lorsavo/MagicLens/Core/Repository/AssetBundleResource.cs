/*
 * Wraps one loaded AssetBundle so it can be held and released as a resource. Dispose clears the
 * bundle field, so a second Dispose does nothing.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// A loaded asset bundle; disposing it unloads the bundle and its loaded assets.
    /// </summary>
    public class AssetBundleResource : IDisposable
    {
        private AssetBundle assetBundle;

        public AssetBundleResource(AssetBundle assetBundle)
        {
            this.assetBundle = assetBundle;
        }

        /// <summary>
        /// A static form of Dispose, usable where a one-argument method group is wanted.
        /// </summary>
        public static void Destroy(AssetBundleResource assetBundleResource)
        {
            assetBundleResource.Dispose();
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return assetBundle.LoadAsset<T>(name);
        }

        public Object GetFirstAsset()
        {
            // Loads every asset of the bundle and returns the first in the order Unity gives; an
            // empty bundle yields null.
            Object[] assets = assetBundle.LoadAllAssets();
            return assets.Length > 0 ? assets[0] : null;
        }

        public void Dispose()
        {
            if (assetBundle != null)
            {
                // Unload(true) also destroys the objects already loaded from the bundle, so
                // anything still using them loses them.
                assetBundle.Unload(true);
                assetBundle = null;
            }
        }
    }
}
