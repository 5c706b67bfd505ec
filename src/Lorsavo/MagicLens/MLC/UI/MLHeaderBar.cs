using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Async;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.UI
{
    /// <summary>
    /// The app's header bar. Every layer acquires its own <see cref="IHeaderBarController"/> and pushes it while
    /// it is shown; only the controller on top drives the header, and popping it restores the state of the
    /// controller below. The config's switches hide the whole header or its breadcrumbs, and a disabled ML menu
    /// keeps its button hidden.
    /// </summary>
    public class MLHeaderBar
    {
        private readonly List<HeaderBarController> controllerStack = new List<HeaderBarController>();
        private readonly IMagicLensSetup magicLensSetup;
        private readonly LayerStackManager layerStackManager;
        private HeaderMenuBehaviour headerBehaviour;

        public MLHeaderBar(IMagicLensSetup magicLensSetup, LayerStackManager layerStackManager)
        {
            this.magicLensSetup = magicLensSetup;
            this.layerStackManager = layerStackManager;
        }

        public void SetHeaderMenu(HeaderMenuBehaviour headerBehaviour)
        {
            this.headerBehaviour = headerBehaviour;
            headerBehaviour.BreadcrumbsMenu.gameObject.SetActive(magicLensSetup.MagicLensApp.EnableBreadcrumbs);
        }

        public IHeaderBarController AcquireHeaderController()
        {
            return new HeaderBarController(headerBehaviour, layerStackManager);
        }

        public void Push(IHeaderBarController headerController)
        {
            var controller = headerController as HeaderBarController;
            if (controller == null)
            {
                return;
            }

            controllerStack.Remove(controller);
            controllerStack.Add(controller);

            SetCurrentController(controller);
        }

        public void Pop(IHeaderBarController headerController)
        {
            int index = controllerStack.LastIndexOf(headerController as HeaderBarController);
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

            SetCurrentController(controllerStack.Count > 0 ? controllerStack[controllerStack.Count - 1] : null);
        }

        /// <summary>
        /// Loads the logo into the header with the app's logo margins and background setting.
        /// </summary>
        public IPromise<Sprite> SetLogo(string resourceId)
        {
            MagicLensApp app = magicLensSetup.MagicLensApp;

            return headerBehaviour.SetLogo(resourceId, app.LogoMarginLeft, app.LogoMarginRight, app.LogoMarginTop,
                app.LogoMarginBottom, app.LogoEnableBackground);
        }

        private void SetCurrentController(HeaderBarController controller)
        {
            headerBehaviour.Controller = controller;
            if (controller != null)
            {
                controller.RestoreState();
                if (!magicLensSetup.MagicLensApp.EnableMLMenu)
                {
                    // MLMenu hid the button for good; restoring a controller's state must not show it again
                    headerBehaviour.GuiButtonGroup.HideButton(headerBehaviour.MagicLensMenuButton);
                }
            }

            // hidden once its parts have woken up (the breadcrumbs menu is set up by the first controller)
            headerBehaviour.gameObject.SetActive(magicLensSetup.MagicLensApp.EnableHeaderMenu);
        }
    }
}
