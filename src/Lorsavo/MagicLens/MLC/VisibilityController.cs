namespace Lorsavo.MagicLens.MLC
{
	using Core.Logger;
	using Core.UnityUtils;
	using Experience.ObjectFader;
	using System;

	/// <summary>
	/// The base behaviour switches the object on or off after DelayIn or DelayOut, raising the
	/// started and ended events around the switch.
	/// </summary>
	public class VisibilityController : IVisibilityController
	{
		private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();
		protected Fader delayFader;

		public VisibilityController(string id, UnityModel unityModel, IUnityProvider unityProvider, float delayIn = 0f, float delayOut = 0f)
		{
			Id = id;
			UnityModel = unityModel;
			DelayIn = delayIn;
			DelayOut = delayOut;

			// delayFader is given the delay as its duration and the immediate show or hide as its
			// callback.
			delayFader = Fader.Create(unityProvider);
		}
	#region Implementation of IVisibilityController

		public string Id { get; private set; }

		public UnityModel UnityModel { get; set; }

		public float DelayIn { get; set; }

		public float DelayOut { get; set; }

		public event EventHandler<EventArgs> FadeInStartedEvent;

		public event EventHandler<EventArgs> FadeInEndedEvent;

		public event EventHandler<EventArgs> FadeOutStartedEvent;

		public event EventHandler<EventArgs> FadeOutEndedEvent;

		public virtual void Initialize()
		{
			//NOP
		}

		/// <summary>
		/// Show this VisibilityController
		/// </summary>
		public virtual void Show()
		{
			Log.Debug("VisibilityController: Show() - DelayIn: " + DelayIn);
			delayFader.FadeIn(DelayIn, ShowImmediate);
		}

		/// <summary>
		/// Show this VisibilityController without a fade, immediately.
		/// </summary>
		public virtual void ShowImmediate()
		{
			// Started is raised before activation and ended after it, so listeners receive both
			// events even without a fade.
			OnFadeInStarted();
			UnityModel.GameObject.SetActive(true);
			OnFadeInEnded();
		}

		/// <summary>
		/// Hide this VisibilityController
		/// </summary>
		public virtual void Hide()
		{
			Log.Debug("VisibilityController: Hide() - DelayOut; " + DelayOut);
			delayFader.FadeOut(DelayOut, HideImmediate);
		}

		/// <summary>
		/// Hide this VisibilityController without a fade, immediately.
		/// </summary>
		public virtual void HideImmediate()
		{
			OnFadeOutStarted();
			UnityModel.GameObject.SetActive(false);
			OnFadeOutEnded();
		}

		/// <summary>
		/// Raises the fade in started event.
		/// </summary>
		protected virtual void OnFadeInStarted()
		{
			// Copying the handler first means a handler removed between the null check and the
			// call cannot cause a null invocation.
			var eventHandler = FadeInStartedEvent;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raises the fade in ended event.
		/// </summary>
		protected virtual void OnFadeInEnded()
		{
			var eventHandler = FadeInEndedEvent;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raises the fade out started event.
		/// </summary>
		protected virtual void OnFadeOutStarted()
		{
			var eventHandler = FadeOutStartedEvent;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raises the fade out ended event.
		/// </summary>
		protected virtual void OnFadeOutEnded()
		{
			var eventHandler = FadeOutEndedEvent;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}

	#endregion
	}
}
