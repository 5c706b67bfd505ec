using System;
using TinyIoC;

namespace Lorsavo.MagicLens.Core.IoC
{
    public static class SingletonProvider
    {
        /// <summary>
        /// A factory for TinyIoCContainer.Register that makes its one instance at the first resolve.
        /// </summary>
        public static Func<TinyIoCContainer, T> Create<T>(Func<TinyIoCContainer, T> factory)
        {
            bool created = false;
            T instance = default(T);
            return container =>
            {
                if (!created)
                {
                    instance = factory(container);
                    created = true;
                }
                return instance;
            };
        }
    }
}
