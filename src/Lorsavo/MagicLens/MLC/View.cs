using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.MLC.Parameters;
using System;
using Lorsavo.MagicLens.MLC.Session;

namespace Lorsavo.MagicLens.MLC
{
/// <summary>
/// Magic Lens View Class Acts like a container for objects such as the following Models, Slide Shows , Actions Points, View Points.
/// </summary>
    public class View : IEntity
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();
        public event EventHandler<ViewEventArgs> ViewVisibleEvent;
        public event EventHandler<ViewEventArgs> ViewHiddenEvent;

        private ISessionManager sessionManager;

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="id">ID for the view</param>
        /// <param name="name">Name of the view</param>
        /// <param name="scene">Scene this view belongs to</param>
        /// <param name="sessionManager">session manager</param>
        public View(string id, string name, Scene scene, ISessionManager sessionManager) {
            // All collections start empty so callers can add to them directly. Controller is not
            // set here and must be assigned before Initialize, Show, Hide or State is used.
            this.Id = id;
            this.Scene = scene;
            this.Name = name;
            this.Models = new EntityCollection<Model>();
            this.ActionPoints = new EntityCollection<ActionPoint>();
            this.ViewPoints = new EntityCollection<IViewPoint>();
            this.Slideshows = new EntityCollection<Slideshow>();
            this.Parameters = new EntityCollection<IParameter>();
            this.sessionManager = sessionManager;
        }
        
		public string Id {
			get;
			private set;
		}

        /// <summary>
        /// return the name of the view
        /// </summary>
		public string Name {
			get;
			private set;
		}

        /// <summary>
        /// returns if the view is the default view
        /// </summary>
		public bool IsDefault {
			get;
			set;
		}

        public EntityState State {
            get {
                // The state is held by the controller, not by the view.
                return this.Controller.State;
            }
        }

        /// <summary>
        /// return the current scene
        /// </summary>
		public Scene Scene {
			get ;
			private set;
		}

        /// <summary>
        /// return the target
        /// </summary>
		public Target Target {
			get;
			set;
		}

        /// <summary>
        /// return the models
        /// </summary>
		public EntityCollection<Model> Models {
			get;
			private set;
		}

        /// <summary>
        /// return the action points
        /// </summary>
		public EntityCollection<ActionPoint> ActionPoints {
			get;
			private set;
		}

        /// <summary>
        /// The viewpoints within the view
        /// </summary>
        public EntityCollection<IViewPoint> ViewPoints {
			get;
			private set;
		}
		
        /// <summary>
        /// Slideshows of the view
        /// </summary>
		public EntityCollection<Slideshow> Slideshows {
			get;
			private set;
		}

        /// <summary>
        /// Parameters of the view
        /// </summary>
		public EntityCollection<IParameter> Parameters {
			get;
			private set;
		}
		
        /// <summary>
        /// Menu for the view
        /// </summary>
		public ViewMenu ViewMenu {
			get;
			set;
		}

        /// <summary>
        /// Controller of the view
        /// </summary>
        public ViewController Controller {
			get;
			set;
		}

        /// <summary>
        /// Initialize view. Controller will initialize scene by calling scene.initialize
        /// </summary>
        public virtual void Initialize() {
            // The controller is initialized before the handlers are attached, so events raised
            // during Controller.Initialize are neither logged nor forwarded.
            Controller.Initialize(this);
            Controller.ViewVisibleEvent += HandleViewVisible;
            Controller.ViewHiddenEvent += HandleViewHidden;
        }

        /// <summary>
        /// Show View
        /// </summary>
        public void Show(bool pushToHistory = true) {
            Log.Debug("View: Show()");
            // pushToHistory is passed through to the controller unchanged.
            this.Controller.Show(pushToHistory);
        }

        /// <summary>
        /// Hide View
        /// </summary>
        public void Hide() {
            Log.Debug("View: Hide()");
            this.Controller.Hide();
        }


        #region Private Methods

        /// <summary>
        /// Handle view visible
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="viewArgs">event args</param>
        private void HandleViewVisible(object sender, ViewEventArgs viewArgs)
        {
            // The show is written to the session log before ViewVisibleEvent listeners run.
            sessionManager.LogEntry(this, ActionType.Show);
            OnViewEvent(ViewVisibleEvent, viewArgs);
        }

        /// <summary>
        /// Handles view hidden
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="viewArgs">event args</param>
        private void HandleViewHidden(object sender, ViewEventArgs viewArgs)
        {
            // The hide is written to the session log before ViewHiddenEvent listeners run.
            sessionManager.LogEntry(this, ActionType.Hide);
            OnViewEvent(ViewHiddenEvent, viewArgs);
        }

        /// <summary>
        /// Event for view changes
        /// </summary>
        /// <param name="handler">Event handler</param>
        /// <param name="viewArgs">View event arguments</param>
        private void OnViewEvent(EventHandler<ViewEventArgs> handler, ViewEventArgs viewArgs) {
            // An event with no listeners is null. Listeners see this view as the sender, not the
            // controller.
            if (null != handler) {
                handler(this, viewArgs);
            }
        }

        #endregion Private Methods
    }
}
