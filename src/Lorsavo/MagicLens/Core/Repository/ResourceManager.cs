/*
 * Keeps one loader per resource type and passes the clean-up and logging calls on to every
 * registered loader. Loaders are stored as objects keyed by typeof(T) and cast back on lookup, so
 * GetResourceLoader<T> works only for a T registered earlier.
 */
using System;
using System.Collections.Generic;

namespace Lorsavo.MagicLens.Core.Repository
{
    public class ResourceManager : IResourceManager
    {
        private readonly Dictionary<Type, object> loaders = new Dictionary<Type, object>();
        private readonly List<Action> removeUnusedResources = new List<Action>();
        private readonly List<Action> logUsedResources = new List<Action>();

        public event EventHandler RemoveUnusedResourcesEvent;

        public void RegisterResourceLoader<T>(IManagedResourceLoader<T> loader)
        {
            loaders[typeof(T)] = loader;
            // Registering a second loader for the same T replaces its dictionary entry, but this
            // list and the log list still gain another entry.
            removeUnusedResources.Add(loader.RemoveUnusedResources);
            logUsedResources.Add(loader.LogUsedResources);
        }

        public IResourceLoader<T> GetResourceLoader<T>()
        {
            object loader;
            if (!loaders.TryGetValue(typeof(T), out loader))
            {
                throw new ResourceException("No resource loader for " + typeof(T).Name);
            }
            return (IResourceLoader<T>)loader;
        }

        public void RemoveUnusedResources()
        {
            removeUnusedResources.ForEach(remove => remove());
            // Raised only after every loader has removed its unused resources.
            EventHandler handler = RemoveUnusedResourcesEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void LogUsedResources()
        {
            logUsedResources.ForEach(log => log());
        }
    }
}
