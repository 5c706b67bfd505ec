/*
 * Shows a view, optionally inside a named scene, and keeps a shared history stack of scene changes
 * up to date. An instance is built either from a View object or from a "scene.view" text
 * parameter. Execute then takes one of three paths. If no scene is given or the target scene is
 * already active, it shows the view directly. If no scene is active, it shows the target scene.
 * Otherwise it updates the history and hides the active scene, and HandleSceneHiddenEvent finishes
 * the switch once the hide completes.
 */
using System;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.IoC;

namespace  Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// an action to show a view
    /// </summary>
    public class ActionShowView:IExecutable
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        /// <summary>
        /// Filled by IoCContainer.BuildUp in both constructors; Execute and the history helpers
        /// read it.
        /// </summary>
        [Inject]
        protected HistoryStack historyStack;

        private MagicLensApp app;
        private SceneManager sceneManager;
        private string viewId;

        /// <summary>
        /// default cosntructor
        /// </summary>
        /// <param name="sceneManager">the scene manager</param>
        /// <param name="view">the view</param>
        public ActionShowView(SceneManager sceneManager, View view) {
            // BuildUp runs first so historyStack is already set when this action is pushed to
            // history or executed.
            IoCContainer.Instance.BuildUp(this);
            this.sceneManager = sceneManager;
            this.app = view.Scene.MagicLensApp;
            this.SceneId = view.Scene.Id;
            this.viewId = view.Id;
        }

        /// <summary>
        /// constructor used in controllers
        /// </summary>
        /// <param name="app">magic lens app</param>
        /// <param name="sceneManager">scene manager</param>
        /// <param name="parameter">the parameter</param>
        public ActionShowView(MagicLensApp app, SceneManager sceneManager, string parameter) {
            IoCContainer.Instance.BuildUp(this);
            this.app = app;
            this.sceneManager = sceneManager;
            // Scene id given?
            if (0 < parameter.IndexOf('.')) {
                string[] parameterDivision = parameter.Split('.');
                this.SceneId = parameterDivision[0];
                this.viewId = parameterDivision[1];
            }
            else {
                // A null SceneId makes Execute show the view without checking or switching scenes.
                this.SceneId = null;
                this.viewId = parameter;
            }
        }

        /// <summary>
        /// get the scene id
        /// </summary>
        public string SceneId {
            get;
            private set;
        }

        /// <summary>
        /// get the view id
        /// </summary>
        public string ViewId {
            get {
                return this.viewId;
            }
        }

        /// <summary>
        /// get the view shown
        /// </summary>
        public View View {
            get {
                // Looked up in the app-wide view table by id, not through the scene.
                return this.app.Views[this.viewId];
            }
        }

        /// <summary>
        /// Execute the action
        /// </summary>
        public void Execute() {
            if (null == this.SceneId) {
                this.ShowView(this.viewId);
            }
            else {
                Scene scene = this.app.Scenes[this.SceneId];
                if(null != scene) {
                    // The target scene is already active, so only the view changes and the history
                    // stays as it is.
                    if(this.sceneManager.ActiveScene == scene) {
                        this.ShowView(this.viewId);
                    }
                    else if (null == this.sceneManager.ActiveScene) {
                        VRScene vrScene = scene as VRScene;
                        if (null != vrScene) {
                            vrScene.Show(this.View);
                        }
                        else {
                            scene.Show();
                        }
                    }
                    else {
                        // Don't store same scenes in history
                        string lastSceneIdOfHistoryStack = GetLastSceneIdOfHistoryStack();

                        // When returning to the scene on top of the history, that entry is popped
                        // instead of pushing the current one, so moving between scenes A and B
                        // leaves no A, B, A pile-up.
                        if (lastSceneIdOfHistoryStack == scene.Id) {
                            this.historyStack.Pop();
                        }
                        else {
                            this.PushActiveToHistoryStack();
                        }

                        // Removing before adding keeps a single subscription even if Execute runs
                        // several times before the hide finishes.
                        this.sceneManager.ActiveScene.SceneHiddenEvent -= HandleSceneHiddenEvent;
                        this.sceneManager.ActiveScene.SceneHiddenEvent += HandleSceneHiddenEvent;
                        this.sceneManager.ActiveScene.Hide(false);
                    }
                }
                else {
                    Log.Error("Could not find scene with id: " + SceneId);
                }
            }
        }

        /// <summary>
        /// Gives the scene id of the top history entry for ActionShowView and ActionShowScene, and
        /// null for any other entry. A view action created without a scene id also yields null.
        /// </summary>
        private string GetLastSceneIdOfHistoryStack() {
            IExecutable executable = this.historyStack.Peek();

            if (executable is ActionShowView) {
                return ((ActionShowView)executable).SceneId;
            }
            else if (executable is ActionShowScene) {
                return ((ActionShowScene)executable).Scene.Id;
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Stores the current state so it can be re-executed later. It prefers the active view,
        /// then the active scene, and stores nothing if neither is set.
        /// </summary>
        private void PushActiveToHistoryStack() {
            if (null != this.sceneManager.ActiveView) {
                this.historyStack.Push(new ActionShowView(this.sceneManager, this.sceneManager.ActiveView));
            }
            else {
                if (null != this.sceneManager.ActiveScene) {
                    this.historyStack.Push(new ActionShowScene(this.sceneManager.ActiveScene, this.sceneManager, false));
                }
            }
        }

        /// <summary>
        /// show a view with a id
        /// </summary>
        /// <param name="viewId">the viewid</param>
        protected void ShowView(string viewId) {
            View view = this.app.Views[viewId];
            if (null != view) {
                view.Show();
            }
            else {
                Log.Error("Could not show view with id: " + this.viewId);
            }
        }
        /// <summary>
        /// Handles the Scene hiding event
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">received event args</param>
        private void HandleSceneHiddenEvent(object sender, SceneEventArgs e) {
            // Unsubscribes from the scene that was just hidden so each switch runs this handler
            // once.
            e.Scene.SceneHiddenEvent -= HandleSceneHiddenEvent;

            // An ARScene target is shown as a whole. Any other target is handled as a VRScene and
            // shown with the view looked up by viewId. Both calls pass false to Show.
            Scene scene = this.app.Scenes[SceneId] as ARScene;
            if (scene != null) {
                scene.Show(false);
            }
            else {
                VRScene vrScene = this.app.Scenes[SceneId] as VRScene;
                View sceneView = this.app.Views[this.viewId];
                if (null != sceneView) {
                    vrScene.Show(sceneView, false);
                }
                else {
                    Log.Error("Could not show view with id: " + this.viewId);
                }
            }
        }
    }
}
