/*
 * Records each id it loads through the wrapped loader so that one ReleaseAllResources call can
 * hand every load back to that loader.
 */
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Async;

namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// Loads resources through a shared loader and releases all of them at once.
    /// </summary>
    public class ResourceGroupLoader<T>
    {
        private readonly IResourceLoader<T> loader;
        /// <summary>
        /// Holds one entry per LoadResource call, duplicates included, so an id loaded twice is
        /// released twice, once for each load.
        /// </summary>
        private readonly List<string> loadedIds = new List<string>();

        public ResourceGroupLoader(IResourceLoader<T> loader)
        {
            this.loader = loader;
        }

        public IPromise<T> LoadResource(string id)
        {
            loadedIds.Add(id);
            return loader.LoadResource(id);
        }

        public void ReleaseAllResources()
        {
            foreach (string id in loadedIds)
            {
                loader.ReleaseResource(id);
            }
            loadedIds.Clear();
        }
    }
}
