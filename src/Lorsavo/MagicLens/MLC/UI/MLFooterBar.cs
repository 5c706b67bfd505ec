using System.Collections.Generic;

namespace Lorsavo.MagicLens.MLC.UI
{
    /// <summary>
    /// The app's footer bar. Every layer acquires its own <see cref="IFooterBarController"/> and pushes it while
    /// it is shown; only the controller on top drives the footer, popping it restores the state of the controller
    /// below, and the footer hides when no controller is left.
    /// </summary>
    public class MLFooterBar
    {
        private readonly List<FooterBarController> controllerStack = new List<FooterBarController>();
        private FooterBarBehaviour footerBehaviour;

        public void SetFooterBarBehaviour(FooterBarBehaviour footerBehaviour)
        {
            this.footerBehaviour = footerBehaviour;
        }

        public IFooterBarController AcquireFooterController()
        {
            return new FooterBarController(footerBehaviour);
        }

        public void Push(IFooterBarController footerController)
        {
            var controller = footerController as FooterBarController;
            if (controller == null)
            {
                return;
            }

            controllerStack.Remove(controller);
            controllerStack.Add(controller);

            SetCurrentController(controller);
        }

        public void Pop(IFooterBarController footerController)
        {
            int index = controllerStack.LastIndexOf(footerController as FooterBarController);
            if (index < 0)
            {
                return;
            }

            controllerStack.RemoveAt(index);

            if (index < controllerStack.Count)
            {
                // a controller below the top was popped: the current one stays
                return;
            }

            if (controllerStack.Count > 0)
            {
                SetCurrentController(controllerStack[controllerStack.Count - 1]);
            }
            else
            {
                footerBehaviour.Controller = null;
                footerBehaviour.Hide();
            }
        }

        private void SetCurrentController(FooterBarController controller)
        {
            footerBehaviour.Controller = controller;
            controller.RestoreState();
        }
    }
}
