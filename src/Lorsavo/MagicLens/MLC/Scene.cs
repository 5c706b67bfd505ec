using System;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.MLC.Parameters;
using Lorsavo.MagicLens.MLC.Session;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// A scene of the app (AR or VR) holding its views; shown and hidden through its <see cref="SceneController"/>.
    /// </summary>
    public abstract class Scene : IEntity
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        public event EventHandler<SceneEventArgs> SceneVisibleEvent;
        public event EventHandler<SceneEventArgs> SceneHiddenEvent;

        private ISessionManager sessionManager;

        protected Scene(string id, MagicLensApp magicLensApp, ISessionManager sessionManager)
        {
            this.Id = id;
            this.MagicLensApp = magicLensApp;
            this.sessionManager = sessionManager;
            this.Views = new EntityCollection<View>();
            this.Parameters = new EntityCollection<IParameter>();
        }

        public string Id { get; private set; }

        public string Name { get; set; }

        public string ThumbnailName { get; set; }

        public bool LoadAsync { get; set; }

        public float NearPlane { get; set; }

        public float FarPlane { get; set; }

        public MagicLensApp MagicLensApp { get; private set; }

        public EntityCollection<View> Views { get; private set; }

        public EntityCollection<IParameter> Parameters { get; private set; }

        public SceneController Controller { get; set; }

        public EntityState State
        {
            get { return Controller.State; }
        }

        /// <summary>
        /// The view of this scene that is shown, or null.
        /// </summary>
        public View ActiveView
        {
            get { return Controller.ActiveView; }
        }

        public virtual void Initialize()
        {
            Controller.SceneVisibleEvent += HandleSceneVisible;
            Controller.SceneHiddenEvent += HandleSceneHidden;
        }

        public void Show(bool pushToHistory = true)
        {
            Log.Info("Show scene with id: " + Id);
            Controller.Show(pushToHistory);
        }

        /// <summary>
        /// Hides the scene; with <paramref name="popHistory"/> false its history entries are kept (a caller that
        /// switches to another scene has just pushed the way back to this one).
        /// </summary>
        public void Hide(bool popHistory = true)
        {
            Log.Info("Hide scene with id: " + Id);
            Controller.Hide(popHistory);
        }

        private void HandleSceneVisible(object sender, SceneEventArgs e)
        {
            sessionManager.LogEntry(this, ActionType.Show);
            OnSceneEvent(SceneVisibleEvent);
        }

        private void HandleSceneHidden(object sender, SceneEventArgs e)
        {
            sessionManager.LogEntry(this, ActionType.Hide);
            OnSceneEvent(SceneHiddenEvent);
        }

        private void OnSceneEvent(EventHandler<SceneEventArgs> handler)
        {
            if (handler != null)
            {
                handler(this, new SceneEventArgs(this));
            }
        }
    }
}
