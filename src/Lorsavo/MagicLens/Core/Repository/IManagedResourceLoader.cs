namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// A resource loader that a resource manager looks after.
    /// </summary>
    public interface IManagedResourceLoader<T> : IResourceLoader<T>
    {
        void RemoveUnusedResources();

        void LogUsedResources();
    }
}
