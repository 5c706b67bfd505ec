using System;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.Logger;

namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// Loads a resource once per id and shares its promise while the id is referenced; after the last
    /// release the cache destroys it.
    /// </summary>
    public class ResourceLoader<T> : IManagedResourceLoader<T>
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private readonly IResourceCache<IPromise<T>> cache;
        private readonly Func<string, IPromise<T>> load;
        private readonly ReferenceCounter references = new ReferenceCounter();

        public ResourceLoader(IResourceCache<IPromise<T>> cache, Func<string, IPromise<T>> load)
        {
            this.cache = cache;
            this.load = load;
        }

        /// <summary>
        /// Destroys the resource of the promise once it has resolved.
        /// </summary>
        public static void DestroyResource(string id, IPromise<T> promise, Action<T> destroy)
        {
            promise.OnResolved(resource =>
            {
                Log.Debug("Destroy resource: " + id);
                destroy(resource);
            });
        }

        public IPromise<T> LoadResource(string id)
        {
            references.AddReference(id);
            if (cache.HasResource(id))
            {
                return cache.GetResource(id);
            }
            IPromise<T> promise = load(id);
            cache.AddResource(id, promise);
            return promise;
        }

        public void ReleaseResource(string id)
        {
            if (!references.RemoveReference(id))
            {
                cache.ReleaseResource(id);
            }
        }

        public void RemoveUnusedResources()
        {
            cache.RemoveUnusedResources(0);
        }

        public void LogUsedResources()
        {
            Log.InfoFormat("Used {0} resources: {1}", typeof(T).Name, references);
        }
    }
}
