/*
 * Drives one view's lifecycle within its scene. Initialize binds the view and builds its
 * ShowAction. Show checks that the scene allows showing and that any target is usable, then starts
 * loading the view's models. It shows the view at once, or puts up the loading screen until
 * model-loaded events report every blocking model loaded. Showing updates the shared history
 * stack, shows models and action points, sets State to Visible and raises ViewVisibleEvent; Hide
 * reverses this and raises ViewHiddenEvent.
 */
using System;
using Lorsavo.MagicLens.Core.Logger;

namespace Lorsavo.MagicLens.MLC
{
    public class ViewChangedEventArgs : EventArgs
    {
        public ViewChangedEventArgs()
        {
        }

        public ViewChangedEventArgs(Scene scene, View activeView, View previousView)
        {
            Scene = scene;
            ActiveView = activeView;
            PreviousView = previousView;
        }

        public Scene Scene { get; internal set; }

        public View ActiveView { get; internal set; }

        public View PreviousView { get; internal set; }
    }

    public class ViewController
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private View view;
        private SceneManager sceneManager;
        private HistoryStack historyStack;
        private bool pushToHistory;
        /// <summary>
        /// False while Show is running, so model-loaded events raised during LoadView cannot show
        /// the view before Show has decided; after that, late events may complete the show.
        /// </summary>
        private bool showViewAfterLoad;

        public ViewController(SceneManager sceneManager, HistoryStack historyStack)
        {
            this.sceneManager = sceneManager;
            this.historyStack = historyStack;
        }

        public event EventHandler<ViewEventArgs> ViewVisibleEvent;

        public event EventHandler<ViewEventArgs> ViewHiddenEvent;

        public ActionShowView ShowAction { get; private set; }

        public EntityState State { get; private set; }

        /// <summary>
        /// Must run before Show or Hide, which dereference the bound view; ShowAction is the entry
        /// the history stack uses to navigate back to this view.
        /// </summary>
        public virtual void Initialize(View view)
        {
            this.view = view;
            this.ShowAction = new ActionShowView(sceneManager, view);
            State = EntityState.Initialized;
        }

        public void Show(bool pushToHistory = true)
        {
            if (!sceneManager.IsShowAllowed(view))
            {
                Log.ErrorFormat(
                    "The scene '{0}' of the view '{1}' is not active. The active scene is: '{2}'",
                    view.Scene.Id, view.Id, sceneManager.ActiveScene?.Id);
                return;
            }

            // The view is refused only when it has a target that is neither tracking nor enabled;
            // views without a target pass.
            if (view.Target != null && !view.Target.IsTracking && !view.Target.IsEnabled)
            {
                Log.Error("The target is not tracking - you should not show this view.");
                return;
            }

            this.pushToHistory = pushToHistory;
            showViewAfterLoad = false;

            LoadView();

            // Add to history stack - only when not already visible
            bool isVisible = State == EntityState.Visible;
            // An already visible view is not shown again and the history is left untouched,
            // although its models were still passed through LoadView.
            if (!isVisible)
            {
                // Scenes that load asynchronously show the view immediately; otherwise the loading
                // screen stays up until HandleModelLoaded finds all blocking models loaded.
                if (view.Scene.LoadAsync || AllModelsLoaded())
                {
                    ShowView();
                }
                else
                {
                    view.Scene.MagicLensApp.ShowLoadingScreen();
                }
            }

            showViewAfterLoad = true;

            Log.InfoFormat("Show view with id {0} ", view.Id);
        }

        public void Hide()
        {
            HideModels();
            HideActionPoints();
            sceneManager.HideView(view);

            State = EntityState.Hidden;
            OnViewHidden();

            Log.InfoFormat("Hide view with id {0} ", view.Id);
        }

        public bool ContainsUnityModel(UnityModel unityModel)
        {
            foreach (Model model in view.Models)
            {
                if (model.UnityModel == unityModel)
                {
                    return true;
                }
            }

            return false;
        }

        public void ShowActionPoint(ActionPoint actionPoint, bool show, bool immediate = false)
        {
            view.Scene.Controller.ShowActionPoint(actionPoint, show, immediate);
        }

        public void AddActionPoint(ActionPoint actionPoint)
        {
            view.Scene.Controller.AddActionPoint(actionPoint);
        }

        private void ShowView()
        {
            // History changes only when a view of this same scene is already active. If this
            // view's ShowAction is on top, the move counts as going back and that entry is popped.
            // Otherwise the active view's ShowAction is pushed, unless pushToHistory is false.
            // Example: A is active and B is shown, so A's action is pushed; then showing A while
            // A's action is on top pops it.
            if (sceneManager.ActiveView != null && view.Scene == sceneManager.ActiveScene)
            {
                if (historyStack.Peek() == ShowAction)
                {
                    historyStack.Pop();
                }
                else if (pushToHistory)
                {
                    historyStack.Push(sceneManager.ActiveView.Controller.ShowAction);
                }
            }

            sceneManager.ShowView(view);

            foreach (Model model in view.Models)
            {
                model.Show();
            }

            foreach (ActionPoint actionPoint in view.ActionPoints)
            {
                actionPoint.Show();
            }

            // State is set before raising the event so that handlers already see the view as
            // Visible.
            State = EntityState.Visible;
            OnViewVisible();
        }

        private void LoadView()
        {
            foreach (Model model in view.Models)
            {
                // Removing before adding leaves exactly one subscription per model, however often
                // Show runs, because removing an absent handler does nothing.
                model.UnityModel.ModelLoadedEvent -= HandleModelLoaded;
                model.UnityModel.ModelLoadedEvent += HandleModelLoaded;

                // Only models with the ViewShow load level are loaded here.
                if (model.LoadLevel == ModelLoadLevel.ViewShow)
                {
                    model.Load();
                }
            }
        }

        private void HideModels()
        {
            foreach (Model model in view.Models)
            {
                model.UnityModel.ModelLoadedEvent -= HandleModelLoaded;
                // Unsubscribing first stops a model that finishes loading after the hide from
                // showing this view.
                model.Hide(ModelLoadLevel.ViewShow);
            }
        }

        private void HideActionPoints()
        {
            foreach (ActionPoint actionPoint in view.ActionPoints)
            {
                actionPoint.Hide();
            }
        }

        private bool AllModelsLoaded()
        {
            foreach (Model model in view.Models)
            {
                // Compares by enum order: a model blocks only if its load level is below ModelShow
                // and its state is below Loaded, so models at ModelShow or higher never delay the
                // view.
                if (model.LoadLevel < ModelLoadLevel.ModelShow && model.State < EntityState.Loaded)
                {
                    return false;
                }
            }

            return true;
        }

        private void HandleModelLoaded(object sender, UnityModelEventArgs e)
        {
            // Ignores events once the view is visible, and events that arrive while Show is still
            // running.
            if (State == EntityState.Visible || !showViewAfterLoad)
            {
                // already visible
                return;
            }

            // In a scene that does not load asynchronously, the event that completes the last
            // blocking model closes the loading screen and shows the view.
            if (!view.Scene.LoadAsync && AllModelsLoaded())
            {
                view.Scene.MagicLensApp.HideLoadingScreen();
                ShowView();
            }
        }

        private void HandleModelHidden(object sender, UnityModelEventArgs modelArgs)
        {
            modelArgs.UnityModel.Release();
            modelArgs.UnityModel.ModelHiddenEvent -= HandleModelHidden;
        }

        private void OnViewVisible()
        {
            if (ViewVisibleEvent != null)
            {
                ViewVisibleEvent(this, new ViewEventArgs(view));
            }
        }

        private void OnViewHidden()
        {
            if (ViewHiddenEvent != null)
            {
                ViewHiddenEvent(this, new ViewEventArgs(view));
            }
        }
    }

    /// <summary>
    /// Event data carrying the view that became visible or hidden.
    /// </summary>
    public class ViewEventArgs : EventArgs
    {
        public ViewEventArgs(View view)
        {
            this.View = view;
        }

        public View View { get; internal set; }
    }
}
