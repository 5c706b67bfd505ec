/*
 * Keeps resources in one dictionary by id. ReleaseResource takes the entry out and hands both id
 * and resource to the destroy callback given at construction, so the cache never holds a released
 * resource and RemoveUnusedResources has no work.
 */
using System;
using System.Collections.Generic;

namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// A cache that destroys a resource as soon as it is released, so it never keeps unused resources.
    /// </summary>
    public class DestroyImmediateCache<T> : IResourceCache<T>
    {
        private readonly Dictionary<string, T> resources = new Dictionary<string, T>();
        private readonly Action<string, T> destroy;

        public DestroyImmediateCache(Action<string, T> destroy)
        {
            this.destroy = destroy;
        }

        public bool HasResource(string id)
        {
            return resources.ContainsKey(id);
        }

        public T GetResource(string id)
        {
            // Throws KeyNotFoundException for an unknown id, so HasResource has to be checked
            // first.
            return resources[id];
        }

        public void AddResource(string id, T resource)
        {
            // Adding under an id already present replaces the entry without destroying the old
            // resource.
            resources[id] = resource;
        }

        public void ReleaseResource(string id)
        {
            T resource;
            if (resources.TryGetValue(id, out resource))
            {
                // The entry is removed before destroy runs, so it is no longer handed out even if
                // destroy throws; releasing an unknown id does nothing.
                resources.Remove(id);
                destroy(id, resource);
            }
        }

        /// <summary>
        /// Nothing is kept after release, so keepCount has nothing to limit.
        /// </summary>
        public void RemoveUnusedResources(int keepCount)
        {
        }
    }
}
