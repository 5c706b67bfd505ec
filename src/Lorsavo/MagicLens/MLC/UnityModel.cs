/*
 * Holds one model's scene data and drives its life cycle through EntityState. Load moves an
 * Initialized model to Loading and requests it from the IModelManager; when that promise resolves,
 * the model becomes Loaded and ModelLoadedEvent fires. Initialize, called by the manager,
 * instantiates the prefab hidden at the configured pose, sets up action sets, materials and
 * bounds, and hooks the visibility controller's fade events. Show and Hide set FadingIn or
 * FadingOut and hand off to the visibility controller, whose fade-end events set Visible or Hidden
 * and raise the matching model events.
 */
using System;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using UnityEngine;
using UnityObject = UnityEngine.Object;

namespace Lorsavo.MagicLens.MLC
{
	/// <summary>
	/// Event data that carries the UnityModel raising the event.
	/// </summary>
	public class UnityModelEventArgs : EventArgs
	{
		#region Constructors

		public UnityModelEventArgs(UnityModel model)
		{
			UnityModel = model;
		}

		#endregion

		#region Properties

		public UnityModel UnityModel { get; internal set; }

		#endregion
	}

	public class UnityModel : IEntity
	{
		#region Static Fields

		private static ILogger Log = LoggerFactory.GetLoggerForClass();

		#endregion

		#region Events

		public event EventHandler<UnityModelEventArgs> ModelLoadedEvent;
		public event EventHandler<UnityModelEventArgs> ModelReleasedEvent;
		public event EventHandler<UnityModelEventArgs> ModelVisibleEvent;
		public event EventHandler<UnityModelEventArgs> ModelHiddenEvent;
		public event EventHandler<ActionSetEventArgs> ActionSetEvent;

		#endregion

		#region Fields

		private IModelManager modelManager;
		/// <summary>
		/// Created only when the prefab has an ActionSetBehaviour; otherwise it stays null.
		/// </summary>
		private ActionSetManager actionSetManager;

		#endregion

		#region Constructors

		public UnityModel(string id, IModelManager modelManager)
		{
			Id = id;
			this.modelManager = modelManager;
		}

		#endregion

		#region Properties

		public string Id { get; private set; }

		public EntityState State { get; private set; }

		public string AssetBundlePath { get; set; }

		public string ModelPath { get; set; }
		public ModelType ModelType { get; set; }

		public Vector3 Position { get; set; }

		public Quaternion Rotation { get; set; }

		public Vector3 Scale { get; set; }

		/// <summary>
		/// Set by Show and by ModelController.Reassign, and cleared when a fade-out ends.
		/// ModelManager parks a released model only while this is null.
		/// </summary>
		public View ActiveView { get; set; }

		public NBounds ObjectBounds { get; set; }

		public Transform Transform
		{
			get
			{
				if (GameObject == null)
				{
					return null;
				}

				return GameObject.transform;
			}
		}

		public GameObject GameObject { get; set; }

		public IVisibilityController VisibilityController { get; set; }

		#endregion

		#region Static Methods

		public static void Destroy(UnityModel unityModel)
		{
			// Resetting to Initialized lets a later Load start over. UnityObject.Destroy takes
			// effect at the end of the frame, so the renderers can still be collected below.
			unityModel.State = EntityState.Initialized;
			UnityObject.Destroy(unityModel.GameObject);
				
			Renderer[] renderers = unityModel.GameObject.GetComponentsInChildren<Renderer>(true);
			foreach (var renderer in renderers)
			{
				renderer.DestroyMaterials();
			}
			
			unityModel.GameObject = null;
		}

		#endregion

		#region Public Methods

		public void Initialize(Transform parent, GameObject modelPrefab, ModelTypeMaterialManager modelTypeMaterialManager)
		{
			// VisibilityController must already be set, because it is used further down without a
			// null check.
			GameObject = UnityObject.Instantiate(modelPrefab);
			Transform.SetParent(parent);
			Transform.position = Position;
			Transform.rotation = Rotation;
			Transform.localScale = Scale;

			// Hide immediate
			GameObject.SetActive(false);

			ActionSetBehaviour actionSetBehaviour = GameObject.GetComponent<ActionSetBehaviour>();
			if (actionSetBehaviour != null)
			{
				actionSetManager = new ActionSetManager(this, actionSetBehaviour.ActionSets);
				actionSetManager.Initialize();
			}
			
			// assign materials to the model depending on the ModelType property
			modelTypeMaterialManager.SetMaterials(this);
			
			CalculateBounds();
			VisibilityController.Initialize();

			// Removing each handler before adding it keeps exactly one subscription when
			// Initialize runs again, such as after Destroy and a new load.
			VisibilityController.FadeInEndedEvent -= HandleFadeInEnded;
			VisibilityController.FadeInEndedEvent += HandleFadeInEnded;

			VisibilityController.FadeOutEndedEvent -= HandleFadeOutEnded;
			VisibilityController.FadeOutEndedEvent += HandleFadeOutEnded;

			Log.Info("Initialized the Unity model: " + Id);
		}

		public void Load()
		{
			Log.InfoFormat("Load Unity model with id '{0}'", Id);
			// A model in any other state keeps its state. A model that is already Loaded still
			// calls the manager, which adds a reference, but the handler below then changes
			// nothing.
			if(State == EntityState.Initialized)
				State = EntityState.Loading;

			modelManager.LoadUnityModel(this)
				.OnResolved(unityModel =>
				{
					// Only a model still in Loading advances. A resolution that arrives after
					// Destroy has reset the state, or one from a repeated Load, raises no event.
					if (State == EntityState.Loading)
					{
						State = EntityState.Loaded;
						Log.InfoFormat("Successfully loaded Unity model with id '{0}'", Id);

						OnModelLoaded();
					}
				});
		}

		public void Release()
		{
			Log.InfoFormat("Release Unity model with id '{0}'", Id);

			// The released event is raised after the manager call whether or not the reference
			// count reached zero.
			modelManager.ReleaseUnityModel(this);
			OnModelReleased();
		}

		public void ShowActionSet(string actionSetId)
		{
			if (ActiveView == null)
			{
				Log.Warn("Can not show action set because unity model is not visible in any view.");
				return;
			}

			actionSetManager.ShowActionSet(ActiveView, actionSetId);
		}

		public void HideActionSet(string actionSetId)
		{
			if (ActiveView == null)
			{
				Log.Warn("Can not hide action set because unity model is not visible in any view.");
				return;
			}

			actionSetManager.HideActionSet(ActiveView, actionSetId);
		}
		public void SwitchActionSet(string oldActionSetId, string newActionSetId)
		{
			if (ActiveView == null)
			{
				Log.Warn("Can not switch action sets because unity model is not visible in any view.");
				return;
			}

			actionSetManager.SwitchActionSets(ActiveView, oldActionSetId, newActionSetId);
		}

		public void ExecuteActionSetAction(string actionName)
		{
			OnActionSetActionExecuted(actionName);
		}

		public void Show(View view)
		{
			Show(view, false);
		}

		public void ShowImmediate(View view)
		{
			Show(view, true);
		}

		public void Hide()
		{
			// Hiding needs a loaded model, so any state ordered below Loaded is rejected with an
			// error.
			if (State < EntityState.Loaded)
			{
				Log.ErrorFormat("Unity model with id '{0}' is not loaded. Load the model before using Hide().", Id);
				return;
			}

			// Already hidden?
			if (State == EntityState.Hidden)
			{
				return;
			}

			State = EntityState.FadingOut;
			VisibilityController.Hide();
		}

		public void HideImmediate()
		{
			if (State < EntityState.Loaded)
			{
				Log.ErrorFormat("Unity model with id '{0}' is not loaded. Load the model before using Hide().", Id);
				return;
			}

			// Already hidden?
			if (State == EntityState.Hidden)
			{
				return;
			}

			// This differs from Hide only in the controller call. The Hidden state still arrives
			// through the fade-out-ended event.
			State = EntityState.FadingOut;
			VisibilityController.HideImmediate();
		}

		public void CalculateBounds()
		{
			ObjectBounds = GameObject.CalculateBounds(true);
		}

		#endregion

		#region Event Dispatching

		private void OnModelLoaded()
		{
			var eventArgs = new UnityModelEventArgs(this);

			// Copying the delegate before the null check prevents a null call if a handler is
			// removed on another thread.
			var handler = ModelLoadedEvent;
			if (handler != null)
			{
				handler(this, eventArgs);
			}
		}

		private void OnModelReleased()
		{
			var eventArgs = new UnityModelEventArgs(this);

			var handler = ModelReleasedEvent;
			if (handler != null)
			{
				handler(this, eventArgs);
			}
		}

		private void OnModelVisible()
		{
			var eventArgs = new UnityModelEventArgs(this);

			var handler = ModelVisibleEvent;
			if (handler != null)
			{
				handler(this, eventArgs);
			}
		}

		private void OnModelHidden()
		{
			var eventArgs = new UnityModelEventArgs(this);

			var handler = ModelHiddenEvent;
			if (handler != null)
			{
				handler(this, eventArgs);
			}
		}

		private void OnActionSetActionExecuted(string actionName)
		{
			var eventArgs = new ActionSetEventArgs(actionName);

			var handler = ActionSetEvent;
			if (handler != null)
			{
				handler(this, eventArgs);
			}
		}

		#endregion

		#region Event Handling

		private void HandleFadeInEnded(object sender, EventArgs e)
		{
			State = EntityState.Visible;
			OnModelVisible();
		}

		private void HandleFadeOutEnded(object sender, EventArgs e)
		{
			State = EntityState.Hidden;
			// Clearing the view lets ModelManager.ReleaseUnityModel reparent the instance. It also
			// makes a pending ModelController show skip the model.
			ActiveView = null;
			OnModelHidden();
		}

		#endregion

		#region Private Methods

		private void Show(View view, bool immediate)
		{
			if (State < EntityState.Loaded)
			{
				Log.ErrorFormat("Unity model with id '{0}' is not loaded. Load the model before using Show().", Id);
				return;
			}

			// Already visible?
			if (State == EntityState.Visible)
			{
				return;
			}

			// The state is set before the controller call because an immediate show can raise
			// fade-in-ended synchronously and set Visible. Assigning FadingIn afterwards would
			// overwrite that.
			State = EntityState.FadingIn;
			ActiveView = view;

			if (immediate)
			{
				VisibilityController.ShowImmediate();
			}
			else
			{
				VisibilityController.Show();
			}
		}

		#endregion
	}
}
