/*
 * Pairs a model's identity and load level with its Unity-side object and hands lifecycle,
 * visibility and animation calls to an assigned ModelController. Controller and UnityModel are set
 * after construction and must be assigned before the calls that read them; Show and Hide also log
 * and record a session entry before delegating.
 */
using Lorsavo.MagicLens.MLC.Session;
using UnityEngine;
using Logger = Lorsavo.MagicLens.Core.Logger;

namespace Lorsavo.MagicLens.MLC
{
    public class Model: IEntity
    {
        private ISessionManager sessionManager;

        private static readonly Logger.ILogger Log = Logger.LoggerFactory.GetLoggerForClass();

        public Model(string id, View view, ISessionManager sessionManager)
		{
            View = view;
			Id = id;
            ViewPoints = new EntityCollection<IViewPoint>();
            this.sessionManager = sessionManager;
        }

		#region IModel

		public string Id
		{
			get;
			private set;
		}

		public ModelLoadLevel LoadLevel
		{
			get;
			set;
		}

		public UnityModel UnityModel
		{
			get;
			set;
		}

        public View View
        {
            get;
            private set;
        }

        public EntityCollection<IViewPoint> ViewPoints
        {
            get;
            private set;
        }

		#endregion

		#region IEntity

		/// <summary>
		/// Transform and State read through UnityModel, so they need it to be assigned.
		/// </summary>
		public Transform Transform
		{
			get
			{
				return UnityModel.Transform;
			}
		}

		public EntityState State
		{
			get
			{
				return UnityModel.State;
			}
		}

		public ModelController Controller
		{
			get;
			set;
		}

		/// <summary>
		/// Controller must be set before this call; the controller receives this model.
		/// </summary>
		public virtual void Initialize()
		{
			Controller.Initialize(this);
		}

		public void Load()
		{
			Controller.Load();
		}

		public void Release()
		{
			Controller.Release();
		}

		public void Show()
		{
			Log.Info("Show model: " + Id);
			sessionManager.LogEntry(this, ActionType.Show);
			Controller.Show(true);
		}

		public void Hide()
		{
			Hide(ModelLoadLevel.ModelShow);
		}

		public void Hide(ModelLoadLevel releaseLevel)
		{
			Log.Info("Hide model: " + Id);
			// The session entry is recorded before the controller hides the model, so it is
			// written even if the controller call fails.
			sessionManager.LogEntry(this, ActionType.Hide);
			Controller.Hide(releaseLevel);
		}

		public void PlayAnimation(string animationName = null, ModelController.AnimationDirection animationDirection = ModelController.AnimationDirection.Forward)
		{
			Controller.PlayAnimation(animationName, animationDirection);
		}

		public void StopAnimation(string animationName = null)
		{
			Controller.StopAnimation(animationName);
		}

		public bool IsFocused
		{
			get;
			set;
		}

		#endregion
	}
}
