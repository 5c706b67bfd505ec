using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Logger;
using ICSharpCode.SharpZipLib.Zip;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.Repository;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Keeps shown scenes as a stack whose last element is the active scene, and one active view
    /// per scene.
    /// </summary>
    public class SceneManager
    {
        
        private List<Scene> scenes;
        private Dictionary<Scene, View> activeViews;
        
        /// <summary>
        /// One args instance is reused for every ViewChangedEvent. Its fields are overwritten on
        /// the next change, so handlers must not keep it.
        /// </summary>
        private ViewChangedEventArgs viewChangedArgs;
        private View nextView;
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        public SceneManager()
        {
            this.scenes = new List<Scene>();
            this.activeViews = new Dictionary<Scene, View>();
            this.viewChangedArgs = new ViewChangedEventArgs();
        }

        #region Events

        public event EventHandler<ViewChangedEventArgs> ViewChangedEvent;
        public event EventHandler<SceneChangedEventArgs> SceneChangedEvent;

        #endregion

        #region Public Interface

        /// <summary>
        /// Gets the currently active scene.
        /// </summary>
        /// <value>The currently active scene.</value>
        public Scene ActiveScene
        {
            get
            {
                if (scenes.Count == 0)
                {
                    return null;
                }
                return this.scenes[scenes.Count - 1];
            }
        }

        /// <summary>
        /// Gets the currently active view.
        /// </summary>
        /// <value>The currently active view,</value>
        public View ActiveView
        {
            get
            {
                if (this.ActiveScene != null)
                {
                    return GetActiveView(this.ActiveScene);
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the previous active view.
        /// </summary>
        /// <value>The previous active view.</value>
        public View PreviousActiveView
        {
            get
            {
                if (this.scenes.Count > 1)
                {
                    return GetActiveView(this.scenes[scenes.Count - 2]);
                }
                return null;
            }
        }


        /// <summary>
        /// Returns the scene directly above the given one in the stack. Returns null when the scene
        /// is not in the stack or is on top.
        /// </summary>
        public Scene GetOverlayingScene(Scene scene)
        {
            int index = scenes.IndexOf(scene);
            if (index == -1 || index == scenes.Count - 1)
            {
                return null;
            }
            return scenes[index + 1];
        }

        /// <summary>
        /// Shows the specified scene.
        /// </summary>
        /// <param name="scene">The scene to show.</param>
        public void ShowScene(Scene scene)
        {
            // The previous scene is captured before the push so the event carries both scenes.
            Scene previousScene = ActiveScene;
            scenes.Add(scene);

            scene.MagicLensApp.ActiveScene = ActiveScene;

            this.OnSceneChanged(new SceneChangedEventArgs(previousScene, ActiveScene));
        }

        /// <summary>
        /// Hides the specified scene.
        /// </summary>
        /// <param name="scene">The scene to hide.</param>
        public void HideScene(Scene scene)
        {
            // Only the top scene may be hidden. This needs at least one scene, because on an empty
            // stack the index throws.
            if (scene != scenes[scenes.Count - 1])
            {
                Log.Error("Hide is only allowed for the active scene");
                return;
            }
            scenes.Remove(scene);

            // The app's active scene becomes the one below, or null when the stack is now empty.
            scene.MagicLensApp.ActiveScene = ActiveScene;

            this.OnSceneChanged(new SceneChangedEventArgs(scene, ActiveScene));
        }

        /// <summary>
        /// Determines whether the specified view is allowed to be shown.
        /// </summary>
        /// <returns><c>true</c> if the view is allowed to be shown.</returns>
        /// <param name="view">View to check</param>
        public bool IsShowAllowed(View view)
        {
            // A view is allowed when its scene is anywhere in the stack, not only on top.
            return scenes.Contains(view.Scene);
        }

        /// <summary>
        /// Determines whether the specified model is allowed to be activated.
        /// </summary>
        /// <returns><c>true</c> if the model is allowed to be activated.</returns>
        /// <param name="model">Model to check</param>
        public bool IsShowAllowed(Model model)
        {
            // A model may be shown if it belongs to the active scene, or if its UnityModel's
            // active view is this view or none.
            if (model.View.Scene == this.ActiveScene)
            {
                return true;
            }
            else if (model.View == model.UnityModel.ActiveView
                    || model.UnityModel.ActiveView == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified model is allowed to be deactivated.
        /// </summary>
        /// <returns><c>true</c> if is hide allowed the specified model; otherwise, <c>false</c>.</returns>
        /// <param name="model">Model.</param>
        public bool IsHideAllowed(Model model)
        {
            // During a view switch, hiding is refused for models the next view also contains, so
            // shared models stay active.
            if (this.nextView != null)
            {
                return !nextView.Controller.ContainsUnityModel(model.UnityModel);
            }
            else if (model.View == model.UnityModel.ActiveView)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the active view of the specified scene.
        /// </summary>
        /// <returns>The active view.</returns>
        /// <param name="scene">Scene.</param>
        public View GetActiveView(Scene scene)
        {
            if (scene == null)
            {
                return null;
            }
            View v;
            activeViews.TryGetValue(scene, out v);

            return v;
        }

        /// <summary>
        /// Shows the specified view.
        /// </summary>
        /// <param name="view">The view to show.</param>
        public void ShowView(View view)
        {
            if (!IsShowAllowed(view))
            {
                Log.WarnFormat("The scene '{0}' of the view '{1}' is not active. The active scene is: '{2}'", view.Scene.Id, view.Id, ActiveScene?.Id);
                return;
            }

            View previousView = GetActiveView(view.Scene);
            // If we switch the active view we want to know the next view when deactivating a model,
            // so we can skip this deactivation.

            this.nextView = view;

            if (previousView != null)
            {
                previousView.Hide();
            }

            this.nextView = null;
            // Assigned after the hide, because HideView stores null for this scene.
            activeViews[view.Scene] = view;

            viewChangedArgs.Scene = view.Scene;
            viewChangedArgs.ActiveView = view;
            viewChangedArgs.PreviousView = previousView;

            this.OnViewChanged(viewChangedArgs);
        }

        /// <summary>
        /// Hides the specified view.
        /// </summary>
        /// <param name="view">The view to hide.</param>
        public void HideView(View view)
        {
            if (!IsShowAllowed(view))
            {
                Log.WarnFormat("The scene '{0}' of the view '{1}' is not active. The active scene is: '{2}'", view.Scene.Id, view.Id, ActiveScene?.Id);
                return;
            }

            View previousView = GetActiveView(view.Scene);
            // Storing null keeps the key. GetActiveView returns null either way.
            activeViews[view.Scene] = null;

            // If there is no next view, the view was the last view.
            // In this case, we notify a view change.
            if (nextView == null && previousView != null)
            {
                viewChangedArgs.Scene = previousView.Scene;
                viewChangedArgs.ActiveView = null;
                viewChangedArgs.PreviousView = previousView;

                this.OnViewChanged(viewChangedArgs);
            }
        }


        /// <summary>
        /// Determines whether the specified scene is allowed to be shown.
        /// </summary>
        /// <returns><c>true</c> if scene is allowed to be shown; otherwise, <c>false</c>.</returns>
        /// <param name="scene">Scene to check.</param>
        public bool IsShowAllowed(Scene scene)
        {
            // A scene already in the stack cannot be shown again.
            if (scenes.Contains(scene))
            {
                return false;
            }
            return true;
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// Called when the current view has changed.
        /// </summary>
        /// <param name="viewArgs">View arguments.</param>
        private void OnViewChanged(ViewChangedEventArgs viewArgs)
        {
            if (ViewChangedEvent != null)
            {
                ViewChangedEvent(this, viewArgs);
            }
        }

        /// <summary>
        /// Called when the current scene has changed.
        /// </summary>
        /// <param name="sceneArgs">Scene arguments.</param>
        private void OnSceneChanged(SceneChangedEventArgs sceneArgs)
        {
            if (SceneChangedEvent != null)
            {
                SceneChangedEvent(this, sceneArgs);
            }
        }

        #endregion
    }
}
