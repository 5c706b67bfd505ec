using Lorsavo.MagicLens.Core.Async;

namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// Loads resources by id and shares them: every LoadResource holds a reference until its ReleaseResource.
    /// </summary>
    public interface IResourceLoader<T>
    {
        IPromise<T> LoadResource(string id);

        void ReleaseResource(string id);
    }
}
