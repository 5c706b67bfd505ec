/*
 * Switches to a scene while keeping the history stack in step. When no scene is active, or the
 * target is already active, the scene is shown directly. Otherwise the current scene is hidden
 * first, and the target is shown from the SceneHiddenEvent handler once hiding has finished.
 * Before hiding, an entry for the current view or scene is pushed, unless the top entry already
 * names the target scene; then that entry is popped instead, as a step back.
 */
using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.IoC;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public class ActionShowScene : IExecutable
    {
        [Inject]
        protected HistoryStack historyStack;
        private bool pushToHistory;
        private SceneManager sceneManager;

        /// <summary>
        /// BuildUp runs first so historyStack is available. pushToHistory is passed on to
        /// Scene.Show.
        /// </summary>
        public ActionShowScene(Scene scene, SceneManager sceneManager, bool pushToHistory = true)
        {
            IoCContainer.Instance.BuildUp(this);
            this.Scene = scene;
            this.pushToHistory = pushToHistory;
            this.sceneManager = sceneManager;
        }

        public Scene Scene { get; private set; }

        public void Execute()
        {
            if (ReferenceEquals(sceneManager.ActiveScene, this.Scene) || sceneManager.ActiveScene == null)
            {
                this.Scene.Show(pushToHistory);
            }
            else
            {
                var lastSceneIdOfHistory = GetLastSceneIdOfHistoryStack();
                if (lastSceneIdOfHistory == Scene.Id)
                {
                    historyStack.Pop();
                }
                else
                {
                    PushActiveToHistoryStack();
                }
                // Removing the handler before adding it keeps a repeated Execute from subscribing
                // twice.
                sceneManager.ActiveScene.SceneHiddenEvent -= HandleSceneHiddenEvent;
                sceneManager.ActiveScene.SceneHiddenEvent += HandleSceneHiddenEvent;
                sceneManager.ActiveScene.Hide(false);
            }
        }

        /// <summary>
        /// Only ActionShowView and ActionShowScene entries carry a scene id; any other entry, or an
        /// empty stack, gives null.
        /// </summary>
        private string GetLastSceneIdOfHistoryStack()
        {
            var last = historyStack.Peek();
            if (last is ActionShowView)
            {
                return ((ActionShowView)last).SceneId;
            }
            if (last is ActionShowScene)
            {
                return ((ActionShowScene)last).Scene.Id;
            }
            return null;
        }

        /// <summary>
        /// A view entry is preferred over a scene entry. The scene entry is built with
        /// pushToHistory false.
        /// </summary>
        private void PushActiveToHistoryStack()
        {
            if (sceneManager.ActiveView != null)
            {
                historyStack.Push(new ActionShowView(sceneManager, sceneManager.ActiveView));
            }
            else if (sceneManager.ActiveScene != null)
            {
                historyStack.Push(new ActionShowScene(sceneManager.ActiveScene, sceneManager, false));
            }
        }

        /// <summary>
        /// Unsubscribes first, so this handler reacts only once to each hide started by Execute.
        /// </summary>
        private void HandleSceneHiddenEvent(object sender, SceneEventArgs e)
        {
            e.Scene.SceneHiddenEvent -= HandleSceneHiddenEvent;
            Scene.Show(pushToHistory);
        }
    }
}
