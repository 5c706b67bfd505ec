/*
 * Shows the main menu as a layer on the stack. Show fills in the buttons from the scene, pushes
 * this layer's header, footer and view menu controllers onto the app's bars, and then pushes the
 * layer; OnFadeOutNoReturn pops the three controllers again. The controllers are acquired on the
 * first Show and reused after that. InitializeLayer must run before Show, since it injects the
 * setup and takes the behaviour that holds the buttons.
 */
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.MLC.UI;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// The bottom layer of the app: one button per scene of the main menu, the main menu's user menu in the view menu.
    /// </summary>
    public class MainMenuLayer : MLLayerBase
    {
        [Inject]
        protected IMagicLensSetup magicLensSetup;

        private MainMenuLayerBehaviour mainMenuBehaviour;
        private IHeaderBarController headerController;
        private IFooterBarController footerController;
        private IViewMenuController viewMenuController;

        public override void InitializeLayer(MLLayerStack layerStack, MLLayerBaseBehaviour baseBehaviour)
        {
            IoCContainer.Instance.BuildUp(this);
            // The as-cast leaves this null for a behaviour of another type, and Show then throws
            // on its first line.
            this.mainMenuBehaviour = baseBehaviour as MainMenuLayerBehaviour;

            base.InitializeLayer(layerStack, baseBehaviour);
        }

        public void Show(MainMenuScene mainMenuScene)
        {
            mainMenuBehaviour.BuildUpButtons(mainMenuScene);

            MagicLensApp app = magicLensSetup.MagicLensApp;

            if (headerController == null)
            {
                headerController = app.Header.AcquireHeaderController();
                // The tracker button is hidden once, when the controller is first acquired; later
                // Shows reuse the controller as it is.
                headerController.HideTrackerButton();
            }
            // Pushed on every Show, including when the controller is reused.
            app.Header.Push(headerController);

            if (footerController == null)
            {
                footerController = app.Footer.AcquireFooterController();
            }
            app.Footer.Push(footerController);
            // Pushed and then hidden, so the main menu displays no footer.
            footerController.Hide();

            if (viewMenuController == null)
            {
                viewMenuController = app.ViewMenu.AcquireViewMenuController();
            }
            app.ViewMenu.Push(viewMenuController);
            viewMenuController.SetMenu(null, mainMenuScene.UserMenu);

            // A null user menu, or one without entries, hides the view menu button.
            if (mainMenuScene.UserMenu != null && mainMenuScene.UserMenu.Entries.Count > 0)
            {
                headerController.ShowViewMenuButton();
            }
            else
            {
                headerController.HideViewMenuButton();
            }

            // The layer goes on the stack only after the bars are set up.
            layerStack.Push(this);
        }

        public void Hide()
        {
            // The bar controllers stay pushed here; they are popped in OnFadeOutNoReturn.
            layerStack.Pop(this);
        }

        /// <summary>
        /// The button of the scene, where a scene opened from the main menu starts its transition.
        /// </summary>
        public RectTransform GetButtonRectForScene(Scene scene)
        {
            return mainMenuBehaviour.GetButtonRectTransformForScene(scene);
        }

        public override void OnFadeOutNoReturn()
        {
            base.OnFadeOutNoReturn();

            MagicLensApp app = magicLensSetup.MagicLensApp;
            // These are the controllers pushed in Show; they are still null if Show never ran.
            app.Header.Pop(headerController);
            app.Footer.Pop(footerController);
            app.ViewMenu.Pop(viewMenuController);
        }

        /// <summary>
        /// Intentionally empty: the main menu takes no background settings.
        /// </summary>
        public override void SetBackground(Texture background, float alpha, Color color)
        {
        }

        protected override IMLLayerTransition SetupTransition()
        {
            return new IdleTransition();
        }

        protected override void SetupUnityLayers()
        {
            // Takes one Unity layer from the stack and sets it up for the first camera and the
            // behaviour's object.
            unityLayers = layerStack.AcquireUnityLayers(1);
            SetupUnityLayers(Cameras[0], baseBehaviour.gameObject, unityLayers[0], true);
        }
    }
}
