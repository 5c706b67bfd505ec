/*
 * Plays a named animation, in a given direction, on every model in the active view of the app's
 * active scene. The optional history argument can push an undo entry: "stop" pushes an
 * ActionStopModelAnimation, and "reverse" pushes the same animation in the opposite direction.
 * Entries pushed this way are built without a history argument, so running them pushes nothing
 * further. If the executing instance is the top of the history stack, it removes itself
 * afterwards.
 */
using Lorsavo.MagicLens.Core.IoC;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public class ActionModelAnimation : IExecutable
    {
        [Inject]
        protected HistoryStack historyStack;

        private string history;
        private string animationName;
        private MagicLensApp app;
        private ModelController.AnimationDirection animationDirection;

        /// <summary>
        /// BuildUp runs first so historyStack is injected before Execute can run. history defaults
        /// to null, in which case Execute pushes nothing.
        /// </summary>
        public ActionModelAnimation (MagicLensApp app, string animationName, ModelController.AnimationDirection animationDirection = ModelController.AnimationDirection.Forward, string history = null)
        {
            IoCContainer.Instance.BuildUp(this);
            this.history = history;
            this.animationName = animationName;
            this.app = app;
            this.animationDirection = animationDirection;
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
                        model.PlayAnimation(animationName, animationDirection);
                    }
                    // Any other value, including null, adds no history entry. Under "reverse", a
                    // direction other than Forward or Reverse adds none either.
                    switch (history)
                    {
                        case "stop":
                            historyStack.Push(new ActionStopModelAnimation(app, animationName));
                            break;

                        case "reverse":
                            if (animationDirection == ModelController.AnimationDirection.Forward)
                            {
                                historyStack.Push(new ActionModelAnimation(app, animationName, ModelController.AnimationDirection.Reverse));
                            }
                            else if (animationDirection == ModelController.AnimationDirection.Reverse)
                            {
                                historyStack.Push(new ActionModelAnimation(app, animationName, ModelController.AnimationDirection.Forward));
                            }
                            break;
                    }
                }
                else
                {
                    Debug.LogWarning("animation play error: no active view");
                }
            }
            else
            {
                Debug.LogWarning("animation play error: no active scene");
            }
            // This runs even when no scene or view was active, so an entry that is still on top of
            // history is removed once it has been executed.
            if (ReferenceEquals(historyStack.Peek(), this))
            {
                historyStack.Pop();
            }
        }
    }
}
