/*
 * Loads and releases UnityModel instances, using reference counting and a cache of load promises
 * keyed by model id. On a first load the model comes from a prefab if the PrefabResourceLoader
 * knows the id, and from its asset bundle otherwise. The resulting promise is cached, so later
 * loads of the same id receive the same promise. Each load adds one reference and each release
 * removes one. When no references remain, the model is hidden immediately, dropped from the cache
 * and, for bundle models, its asset bundle is released.
 */
using System;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
	public class ModelManager : IModelManager
	{
		#region Static Fields

		private static ILogger Log = LoggerFactory.GetLoggerForClass();

		#endregion

		#region Fields

		private PrefabResourceLoader prefabResourceLoader;
		private IResourceLoader<AssetBundleResource> assetBundleLoader;
		private ReferenceCounter modelReferences;
		private IResourceCache<IPromise<UnityModel>> modelCache;
		private Transform modelParentTransform;
		private ModelTypeMaterialManager modelTypeMaterialManager;

		#endregion

		#region Constructors

		public ModelManager(IResourceManager resourceManager, IUnityProvider unityProvider, ModelTypeMaterialManager modelTypeMaterialManager, PrefabResourceLoader prefabResourceLoader)
		{
			this.modelTypeMaterialManager = modelTypeMaterialManager;
			this.prefabResourceLoader = prefabResourceLoader;

			assetBundleLoader = resourceManager.GetResourceLoader<AssetBundleResource>();

			modelReferences = new ReferenceCounter();
			// The cache's destroy callback passes UnityModel.Destroy to
			// ResourceLoader.DestroyResource for the cached promise.
			modelCache = new DestroyImmediateCache<IPromise<UnityModel>>((id, resource) =>
			{
				ResourceLoader<UnityModel>.DestroyResource(id, resource, UnityModel.Destroy);
			});

			// Parent for every instantiated model. Released models that are out of any view are
			// also parked here.
			modelParentTransform = unityProvider.CreateChild("ModelManager").transform;

			resourceManager.RemoveUnusedResourcesEvent += HandleRemoveUnusedResources;
		}

		#endregion

		#region Public Methods

		public IPromise<UnityModel> LoadUnityModel(UnityModel unityModel)
		{
			Log.Info("Load Unity model: " + unityModel.Id);

			// Incr. reference counter
			modelReferences.AddReference(unityModel.Id);

			// Check the cache for existing model
			if (modelCache.HasResource(unityModel.Id))
			{
				// The reference was counted before the cache check, so a cache hit still needs a
				// matching ReleaseUnityModel call.
				Log.Info("Load Unity model from cache: " + unityModel.Id);
				return modelCache.GetResource(unityModel.Id);
			}

			IPromise<UnityModel> promise;

			if (IsModelFromPrefab(unityModel.Id))
			{
				bool modelIsValid = LoadFromPrefab(unityModel);
				// Prefab loading finishes synchronously, so its result is wrapped in an already
				// resolved or rejected promise.
				promise = CreatePromise(unityModel, modelIsValid);
			}
			else
			{
				promise = LoadFromAssetBundle(unityModel);
			}

			// Add to cache
			modelCache.AddResource(unityModel.Id, promise);

			// Return promise
			return promise;
		}

		public void ReleaseUnityModel(UnityModel unityModel)
		{
			Log.Info("Release Unity model: " + unityModel.Id);

			// Prevent from being unloaded with unloadUnusedAssets
			if (unityModel.Transform != null && unityModel.ActiveView == null)
			{
				// Passing false to SetParent keeps the instance's local position, rotation and
				// scale instead of its world pose.
				unityModel.Transform.SetParent(modelParentTransform, false);
			}

			// Decr. reference counter
			bool hasReferences = modelReferences.RemoveReference(unityModel.Id);
			// RemoveReference reports whether any references remain. For example, after two loads
			// and one release one reference is left, so nothing is freed yet.
			if (!hasReferences)
			{
				// Hide model immediate and no fade out
				unityModel.HideImmediate();

				// Release from cache
				modelCache.ReleaseResource(unityModel.Id);

				// no need to keep a ref on the asset bundle if we are loading from prefabs.
				if (!IsModelFromPrefab(unityModel.Id))
				{
					// Release from asset bundle loader
					assetBundleLoader.ReleaseResource(unityModel.AssetBundlePath);
				}
			}
		}

		#endregion

		#region Private Methods

		private bool IsModelFromPrefab(string modelId)
		{
			// A null loader means every model comes from an asset bundle.
			return prefabResourceLoader != null && prefabResourceLoader.HasPrefabObject(modelId);
		}

		private bool LoadFromPrefab(UnityModel unityModel)
		{
			// get the prefab
			var modelPrefab = prefabResourceLoader.LoadPrefabObject(unityModel.Id);
			if (modelPrefab == null)
			{
				Log.Error("Can not load the model from the prefab: " + unityModel.Id);
				return false;
			}

			unityModel.Initialize(modelParentTransform, modelPrefab, modelTypeMaterialManager);
			return true;
		}

		private IPromise<UnityModel> LoadFromAssetBundle(UnityModel unityModel)
		{
			string assetBundlePath = unityModel.AssetBundlePath;

			// Load model asset-bundle
			return assetBundleLoader.LoadResource(assetBundlePath)

				// Then clone asset and create model object
				.ThenP(assetBundle =>
				{
					// ThenP continues with the promise returned here. The outer promise therefore
					// ends resolved or rejected, depending on whether a prefab was found in the
					// bundle.
					var isSuccessful = LoadFromAssetBundle(assetBundle, unityModel);
					return CreatePromise(unityModel, isSuccessful);
				});
		}

		/// <summary>
		/// Init the model from the asset bundle.
		/// </summary>
		/// <returns><c>true</c>, if loadFromAssetBundle was successfull, <c>false</c> otherwise.</returns>
		/// <param name="assetBundle">Asset bundle.</param>
		/// <param name="unityModel">Unity model.</param>
		private bool LoadFromAssetBundle(AssetBundleResource assetBundle, UnityModel unityModel)
		{
			// load model from asset bundle
			GameObject modelPrefab = assetBundle.LoadAsset<GameObject>(unityModel.ModelPath);
			if (modelPrefab == null)
			{
				Log.ErrorFormat("Can not find the asset '{0}' in the asset-bundle '{1}'.", unityModel.ModelPath, unityModel.AssetBundlePath);

				// If ModelPath is not in the bundle, the bundle's first asset is used instead.
				modelPrefab = (GameObject) assetBundle.GetFirstAsset();
			}

			if (modelPrefab == null)
			{
				Log.ErrorFormat("Can not find an asset 'in the asset-bundle '{0}'.", unityModel.AssetBundlePath);
				return false;
			}
			
			// Init unity model with loaded prefab
			unityModel.Initialize(modelParentTransform, modelPrefab, modelTypeMaterialManager);
			return true;
		}

		private IPromise<UnityModel> CreatePromise(UnityModel unityModel, bool isValid)
		{
			if (isValid)
			{
				return Promise.Resolved(unityModel);
			}
			return Promise.Rejected<UnityModel>(new ResourceException("Can not load the model with the id: " + unityModel.Id));
		}

		#endregion

		#region Event Handling

		private void HandleRemoveUnusedResources(object sender, EventArgs eventArgs)
		{
			modelCache.RemoveUnusedResources(20);
		}

		#endregion
	}
}
