/*
 * Stops a named animation on every model in the active view of the app's active scene, logging a
 * warning when no scene or view is active. If this instance is on top of the history stack when it
 * runs, as when ActionModelAnimation pushes it as an undo entry, it removes itself afterwards.
 */
using Lorsavo.MagicLens.Core.IoC;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public class ActionStopModelAnimation : IExecutable
    {
        [Inject]
        protected HistoryStack historyStack;

        private string animationName;
        private MagicLensApp app;

        public ActionStopModelAnimation(MagicLensApp app, string animationName)
        {
            IoCContainer.Instance.BuildUp(this);
            this.animationName = animationName;
            this.app = app;
        }

        public void Execute()
        {
            Scene scene = app.ActiveScene;
            if (scene != null)
            {
                View view = scene.ActiveView;
                if (view != null)
                {
                    foreach (Model model in view.Models)
                    {
                        model.StopAnimation(animationName);
                    }
                }
                else
                {
                    Debug.LogWarning("animation stop error: no active view");
                }
            }
            else
            {
                Debug.LogWarning("animation stop error: no active scene");
            }
            if (ReferenceEquals(historyStack.Peek(), this))
            {
                historyStack.Pop();
            }
        }
    }        
}
