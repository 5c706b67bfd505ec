namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// Keeps loaded resources by id and destroys them once they are released.
    /// </summary>
    public interface IResourceCache<T>
    {
        bool HasResource(string id);

        T GetResource(string id);

        void AddResource(string id, T resource);

        /// <summary>
        /// The resource is no longer used: the cache destroys it now or keeps it until RemoveUnusedResources.
        /// </summary>
        void ReleaseResource(string id);

        /// <summary>
        /// Destroys released resources the cache still keeps, leaving at most keepCount of them.
        /// </summary>
        void RemoveUnusedResources(int keepCount);
    }
}
