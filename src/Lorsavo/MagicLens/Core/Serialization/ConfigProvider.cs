using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Async;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.Serialization
{
    /// <summary>
    /// Keeps the XML config registered for an object (a page, a gallery on it...) and gives it deserialized.
    /// </summary>
    public class ConfigProvider
    {
        private readonly Dictionary<GameObject, XmlElementLazyRef> configs = new Dictionary<GameObject, XmlElementLazyRef>();

        public void RegisterConfig(GameObject context, XmlElementLazyRef config)
        {
            configs[context] = config;
        }

        /// <summary>The object's config as a T, or null when none is registered for it.</summary>
        public IPromise<T> GetConfigAsync<T>(GameObject context)
        {
            XmlElementLazyRef config;
            if (!configs.TryGetValue(context, out config))
            {
                return null;
            }
            try
            {
                return Promise.Resolved(config.Deserialize<T>());
            }
            catch (InvalidOperationException e)
            {
                return Promise.Rejected<T>(e);
            }
        }
    }
}
