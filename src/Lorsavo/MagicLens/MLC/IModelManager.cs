using Lorsavo.MagicLens.Core.Async;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Unity models are reference counted. Each LoadUnityModel should be matched by one
    /// ReleaseUnityModel once the model is no longer needed, because the last release unloads it.
    /// </summary>
    public interface IModelManager
    {
        /// <summary>
        /// Tries to load the model if the model is not already loaded (as asset). Otherwise the load will be finished immediately.
        /// This is done by using the model's location.
        /// </summary>
        /// <param name="unityModel">The unity model to load.</param>
        /// <returns>IPromise&lt; UnityModel&gt;.</returns>
        IPromise<UnityModel> LoadUnityModel(UnityModel unityModel);

        /// <summary>
        /// Releases a reference of a unity model. If the reference is the last reference, the model will be unloaded.
        /// </summary>
        /// <param name="unityModel">The unity model to release.</param>
        void ReleaseUnityModel(UnityModel unityModel);
    }
}
