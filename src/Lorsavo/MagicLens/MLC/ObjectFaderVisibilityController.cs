namespace Lorsavo.MagicLens.MLC
{
	using Core.Shaders;
	using Experience.ObjectFader;
	using UnityEngine;
	using Core.UnityUtils;

	/// <summary>
	/// Fades an object in and out through a fader shader. Subclasses supply the shader switcher and
	/// decide which material values follow the fade value.
	/// </summary>
	public abstract class ObjectFaderVisibilityController : VisibilityController
	{
		protected abstract IShaderSwitcher CreateShaderSwitcher();
		protected abstract void SetStaticShaderValues(Material material);
		protected abstract void LerpValues(float fadeValue);
		protected abstract void UpdateShaderValues(Material material, float fadeValue);

		private Fader fader;
		private FaderBehaviour faderBehaviour;

		public ObjectFaderVisibilityController(string id, UnityModel unityModel, IUnityProvider unityProvider) : base(id, unityModel, unityProvider)
		{
			// This fader runs the actual animation. Both handlers run on every fader step, not
			// only when a fade completes.
			fader = Fader.Create(unityProvider);
			fader.FadeInEvent += HandleFadeIn;
			fader.FadeOutEvent += HandleFadeOut;
		}

		/// <summary>
		/// The duration of the animation for Fader
		/// </summary>
		/// <value>The duration.</value>
		public float Duration { get; set; }

		/// <summary>
		/// Use the shared material for (state-less) property updates (default = false)
		/// Use true if you know what you are doing, or when using more than 1023 instances! (will be cheaper than creating materials from a memory and performance view)
		/// </summary>
		/// <value>The use shared material.</value>
		public bool UseSharedMaterial { get; set; }

		#region Override IVisibilityController

		public override void Initialize()
		{
			// An existing FaderBehaviour on the object is reused, so calling Initialize again
			// never stacks a second component.
			faderBehaviour = CreateFaderBehaviour(UnityModel.GameObject);
			faderBehaviour.Initialize(CreateShaderSwitcher(), UseSharedMaterial);

			// Starts the subclass values at 0, the faded-out end of the range.
			LerpValues(0f);

		}

		private FaderBehaviour CreateFaderBehaviour(GameObject fadeObject)
		{
			var behaviour = fadeObject.GetComponent<FaderBehaviour>();
			if (behaviour == null)
			{
				behaviour = fadeObject.AddComponent<FaderBehaviour>();
			}

			return behaviour;
		}

		/// <summary>
		/// When enabling, static values go onto each fade material first, then the fader's current
		/// value. A fade started mid-way therefore begins from where the last one stopped.
		/// </summary>
		protected void EnableFaderShader(bool enable)
		{
			if (enable)
			{
				faderBehaviour.EnableFadeMaterial();

				foreach (var mat in faderBehaviour.FadeMaterials)
				{
					SetStaticShaderValues(mat);
					UpdateShaderValues(mat, fader.FadeValue);
				}
			}
			else
			{
				faderBehaviour.EnableDefaultMaterial();
			}
		}

		/// <summary>
		/// Show this VisibilityController
		/// </summary>
		public override void Show()
		{
			// A fade-in is skipped only when the fader already reports In.
			if (fader.FadeState == FadeState.In)
			{
				return;
			}

			delayFader.FadeIn(DelayIn, StartObjectFadeIn);
		}

		/// <summary>
		/// Starts the object fade in.
		/// </summary>
		private void StartObjectFadeIn()
		{
			// The fade shader is switched on before the object becomes active, so its first
			// visible frame already uses the fade material.
			EnableFaderShader(true);
			UnityModel.GameObject.SetActive(true);
			OnFadeInStarted();
			fader.FadeIn(Duration);
		}

		/// <summary>
		/// Show this VisibilityController without a fade, immediately.
		/// </summary>
		public override void ShowImmediate()
		{
			OnFadeInStarted();
			// Putting the fader at In with value 1 makes a later Show return early and a later
			// Hide fade from fully visible.
			fader.SetFaderValue(FadeState.In, 1f);
			EnableFaderShader(false);
			UnityModel.GameObject.SetActive(true);
			OnFadeInEnded();
		}

		/// <summary>
		/// Hide this VisibilityController
		/// </summary>
		public override void Hide()
		{
			if (fader.FadeState == FadeState.Out)
			{
				return;
			}

			delayFader.FadeOut(DelayOut, StartObjectFadeOut);
		}

		/// <summary>
		/// Starts the object fade out.
		/// </summary>
		public void StartObjectFadeOut()
		{
			EnableFaderShader(true);
			OnFadeOutStarted();
			fader.FadeOut(Duration);
		}

		/// <summary>
		/// Hide this VisibilityController without a fade, immediately.
		/// </summary>
		public override void HideImmediate()
		{
			OnFadeOutStarted();
			// Putting the fader at Out with value 0 makes a later Hide return early and a later
			// Show fade from fully hidden.
			fader.SetFaderValue(FadeState.Out, 0f);
			EnableFaderShader(false);
			UnityModel.GameObject.SetActive(false);
			OnFadeOutEnded();
		}


		private void HandleFadeIn(object sender, FadeEventArgs fadeArgs)
		{
			// lerp shader color
			LerpValues(fadeArgs.FadeValue);

			foreach (var mat in faderBehaviour.FadeMaterials)
			{
				UpdateShaderValues(mat, fader.FadeValue);
			}

			// Only the final step restores the default material and raises the ended event.
			// Earlier steps only update the materials.
			if (fadeArgs.FadeState == FadeState.In)
			{
				// reenable the lit shader
				EnableFaderShader(false);
				// dispatch event
				OnFadeInEnded();
			}
		}

		private void HandleFadeOut(object sender, FadeEventArgs fadeArgs)
		{
			// lerp shader color
			LerpValues(fadeArgs.FadeValue);

			foreach (var mat in faderBehaviour.FadeMaterials)
			{
				UpdateShaderValues(mat, fader.FadeValue);
			}

			if (fadeArgs.FadeState == FadeState.Out)
			{
				// reenable the lit shader
				EnableFaderShader(false);
				// The object is deactivated only after the last step, so it stays visible for the
				// whole fade-out.
				UnityModel.GameObject.SetActive(false);
				// dispatch event
				OnFadeOutEnded();
			}
		}

		#endregion
	}
}
