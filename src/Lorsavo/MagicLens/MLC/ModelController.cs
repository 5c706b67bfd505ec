/*
 * Coordinates one Model's loading, showing, hiding and animation on top of its UnityModel, and the
 * SceneManager decides whether a show or a hide is allowed. Initialize must be called first, since
 * every other method reads the stored model. Showing goes through Reassign: an Initialized model
 * is loaded and shown from ModelLoadedEvent, a Loading model waits for that event, and a model in
 * any other state is shown at once. Hiding either releases the model, fades it out and then
 * releases it, or only hides it; the choice depends on its load level.
 */
using Lorsavo.MagicLens.Core.Logger;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
	public class ModelController
	{
		#region Constants

		public enum AnimationDirection
		{
			Forward,
			Reverse,
			PingPong
		};

		private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

		#endregion

		#region Fields

		private Model model;
		private UnityModel unityModel;
		/// <summary>
		/// Set while a show waits for loading to finish. Hide clears it, so a load that finishes
		/// afterwards no longer shows the model.
		/// </summary>
		private bool showModelAfterLoad;
		private SceneManager sceneManager;

		#endregion

		#region Constructors

		public ModelController(SceneManager sceneManager)
		{
			this.sceneManager = sceneManager;
		}

		#endregion

		#region Public Methods

		public void Initialize(Model model)
		{
			this.model = model;
			unityModel = model.UnityModel;
		}

		public void Load()
		{
			model.UnityModel.Load();
		}

		public void Release()
		{
			// Also detaches the handler that Hide attached, so a fade-out that ends in a release
			// triggers Release only once.
			unityModel.ModelHiddenEvent -= HandleModelHidden;
			model.UnityModel.Release();
		}

		public void Show(bool loadModel = true)
		{
			// Models with the ModelShow load level are loaded only when shown. Passing loadModel
			// as false skips this step.
			if (loadModel && model.LoadLevel == ModelLoadLevel.ModelShow)
			{
				Load();
			}

			if (!sceneManager.IsShowAllowed(model))
			{
				return;
			}

			Reassign();
		}

		public void Hide(ModelLoadLevel releaseLevel)
		{
			showModelAfterLoad = false;
			unityModel.ModelLoadedEvent -= HandleModelLoaded;

			// For small loadLevels <= hide force unload, otherwise just hide but keep the model in memory
			if (model.LoadLevel == releaseLevel || model.LoadLevel == ModelLoadLevel.ModelShow)
			{
				// A model that is not loaded, or that the scene may not hide, is released at once.
				// Otherwise it fades out first and HandleModelHidden releases it.
				if (unityModel.State < EntityState.Loaded || !sceneManager.IsHideAllowed(model))
				{
					unityModel.Release();
				}
				else
				{
					unityModel.ModelHiddenEvent += HandleModelHidden;
					unityModel.Hide();
				}
			}
			else
			{
				// At this load level the model stays in memory. It is only hidden, and only if it
				// is loaded and the scene allows the hide.
				if (unityModel.State >= EntityState.Loaded && sceneManager.IsHideAllowed(model))
				{
					unityModel.Hide();
				}
			}
		}

		public void Reassign()
		{
			model.UnityModel.ActiveView = model.View;

			switch (model.State)
			{
				case EntityState.Initialized:
					Log.ErrorFormat("Model with id '{0}' was not loaded by load level. Therefore load it now.", model.Id);

					Load();
					ShowModelAfterLoad();
					break;

				case EntityState.Loading:
					ShowModelAfterLoad();
					break;

				default:
					ShowModel();
					break;
			}
		}

		public void PlayAnimation(string animationName = null, AnimationDirection animationDirection = AnimationDirection.Forward)
		{
			var gameObject = model.UnityModel.GameObject;
			if(gameObject == null)
			{
				return;
			}

			var animations = gameObject.GetComponentsInChildren<Animation>(true);
			foreach (var animation in animations)
			{
				// With no name given, the component's default clip name is used. A null state
				// means there is no such clip, so this Animation component is skipped.
				var animState = animation[string.IsNullOrEmpty(animationName) && animation.clip != null ? animation.clip.name : animationName];
				if (animState == null)
				{
					continue;
				}

				switch (animationDirection)
				{
					case AnimationDirection.Forward:
						if (!animation.IsPlaying(animationName))
						{
							// If the clip is not playing yet, we need to start from the beginning in order to play it
							animState.normalizedTime = 0;
						}

						animState.speed = 1;
						break;

					case AnimationDirection.Reverse:
						if (!animation.IsPlaying(animationName))
						{
							// If the clip is not playing yet, we need to start from the back in order to play it in reverse
							animState.normalizedTime = 1;
						}

						animState.speed = -1;
						break;

					case AnimationDirection.PingPong:
						// PingPong reverses direction only at the ends. At normalizedTime 1 with
						// speed 1 the speed becomes -1; at 0 with speed -1 it becomes 1. In
						// between, the speed is kept.
						if (animState.normalizedTime >= 1)
						{
							animState.speed *= animState.speed > 0 ? -1 : 1;
						}
						else if (animState.normalizedTime <= 0)
						{
							animState.speed *= animState.speed > 0 ? 1 : -1;
						}

						break;
				}

				animState.normalizedTime = Mathf.Clamp01(animState.normalizedTime);

				if (string.IsNullOrEmpty(animationName))
				{
					animation.Play();
				}
				else
				{
					animation.Play(animationName);
				}
			}
		}

		public void StopAnimation(string animationName = null)
		{
			var gameObject = model.UnityModel.GameObject;
			if (gameObject == null)
			{
				return;
			}

			var animations = gameObject.GetComponentsInChildren<Animation>(true);
			foreach (var animation in animations)
			{
				if (string.IsNullOrEmpty(animationName))
				{
					animation.Stop();

					// Sampling each clip at time 0 returns the object to its first-frame pose
					// after stopping.
					foreach (AnimationState animState in animation)
					{
						animState.clip.SampleAnimation(gameObject, 0.0f);
					}
				}
				else if (animation[animationName] != null)
				{
					animation[animationName].clip.SampleAnimation(gameObject, 0.0f);
					animation.Stop(animationName);
				}
			}
		}

		#endregion

		#region Private Methods

		private void ShowModel()
		{
			// Check if the model should still be visible
			if (model.UnityModel.ActiveView != model.View)
			{
				return;
			}

			// The model is registered with its view's scene controller before its UnityModel
			// starts to show.
			model.View.Scene.Controller.AddModel(model);
			model.UnityModel.Show(model.View);
		}

		private void ShowModelAfterLoad()
		{
			showModelAfterLoad = true;
			// Removing the handler before adding it keeps one subscription when this runs several
			// times before loading ends.
			unityModel.ModelLoadedEvent -= HandleModelLoaded;

			unityModel.ModelLoadedEvent += HandleModelLoaded;
		}

		#endregion

		#region Event Handling

		private void HandleModelLoaded(object sender, UnityModelEventArgs modelArgs)
		{
			if (showModelAfterLoad)
			{
				ShowModel();
			}

			unityModel.ModelLoadedEvent -= HandleModelLoaded;
		}

		private void HandleModelHidden(object sender, UnityModelEventArgs e)
		{
			// Only release when fade out finished
			Release();
		}

		#endregion
	}
}
