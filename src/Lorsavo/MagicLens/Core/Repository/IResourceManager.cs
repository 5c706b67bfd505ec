using System;

namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// Gives the shared resource loader of each resource type.
    /// </summary>
    public interface IResourceManager
    {
        /// <summary>
        /// Raised by RemoveUnusedResources, for caches kept outside the manager.
        /// </summary>
        event EventHandler RemoveUnusedResourcesEvent;

        IResourceLoader<T> GetResourceLoader<T>();

        void RemoveUnusedResources();

        void LogUsedResources();
    }
}
