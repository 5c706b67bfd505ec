namespace Lorsavo.MagicLens.MLC.Annotation
{
    using Lorsavo.MagicLens.Core.InputController;
    using Lorsavo.MagicLens.Core.IoC;
    using Lorsavo.MagicLens.Core.MLLayerStack;
    using Lorsavo.MagicLens.MLC.Annotation;
    using Lorsavo.MagicLens.MLC.UI;

    using UnityEngine;

    /// <summary>
    /// A layer which shows behaviour of <see cref="AnnotationLayerBehaviour"/>
    /// </summary>
    public class AnnotationLayer : MLLayerBase
    {
        /// <summary>
        /// The setup.
        /// </summary>
        [Inject]
        protected IMagicLensSetup setup;

        /// <summary>
        /// The behaviour <see cref="AnnotationLayerBehaviour"/>.
        /// </summary>
        private AnnotationLayerBehaviour behaviour;

        /// <summary>
        /// The header controller.
        /// </summary>
        private IHeaderBarController headerController;

        /// <summary>
        /// The footer controller.
        /// </summary>
        private IFooterBarController footerController;

        /// <summary>
        /// Gets the input module of the behaviour <see cref="AnnotationLayerBehaviour"/>.
        /// </summary>
        public DrawInput Input
        {
            get
            {
                return this.behaviour.Input;
            }
        }

        /// <summary>
        /// Gets the output module of the behaviour <see cref="AnnotationLayerBehaviour"/>.
        /// </summary>
        public DrawOutput Output
        {
            get
            {
                return this.behaviour.Output;
            }
        }

        /// <summary>
        /// Gets the textboxmanager of the behaviour <see cref="AnnotationLayerBehaviour"/>.
        /// </summary>
        public TextBoxManager TextBoxes
        {
            get
            {
                return this.behaviour.TextBoxes;
            }
        }

        /// <summary>
        /// The initialize layer.
        /// </summary>
        /// <param name="layerStack">
        /// The layer stack.
        /// </param>
        /// <param name="baseBehaviour">
        /// The layer base behaviour <see cref="MLLayerBaseBehaviour"/>.
        /// </param>
        public override void InitializeLayer(MLLayerStack layerStack, MLLayerBaseBehaviour baseBehaviour)
        {
            // Injection runs before base initialization, so setup is available to everything that
            // follows.
            IoCContainer.Instance.BuildUp(this);
            base.InitializeLayer(layerStack, baseBehaviour);
            // baseBehaviour must be an AnnotationLayerBehaviour, or the cast throws
            // InvalidCastException.
            this.behaviour = (AnnotationLayerBehaviour)baseBehaviour;
        }

        /// <summary>
        /// sets a background.
        /// </summary>
        /// <param name="background">
        /// The background.
        /// </param>
        /// <param name="alpha">
        /// The alpha value.
        /// </param>
        /// <param name="color">
        /// The color of the background.
        /// </param>
        public override void SetBackground(Texture background, float alpha, Color color)
        {
        }

        /// <summary>
        /// Show the annotation menu.
        /// </summary>
        /// <param name="createNewAnnotation">
        /// The create new annotation.
        /// </param>
        public void Show(bool createNewAnnotation)
        {
            // Clears any matrix left by the projection transition, so the layer starts with the
            // camera's normal projection.
            this.Cameras[0].ResetProjectionMatrix();
            if (createNewAnnotation)
            {
                // Only queues the capture; the screenshot is taken on the next render of the blit
                // camera.
                this.behaviour.CreateScreenshot();
            }

            this.layerStack.Push(this);
            this.SetupHeaderController();

            // The footer controller is acquired once and reused until OnFadeOutEnd releases it.
            if (this.footerController == null)
            {
                this.footerController = this.setup.MagicLensApp.Footer.AcquireFooterController();
            }

            this.setup.MagicLensApp.Footer.Push(this.footerController);
            // The footer is pushed but kept hidden while this layer is on top.
            this.footerController.Hide();
        }

        /// <summary>
        /// Hide the annotation layer.
        /// </summary>
        public void Hide()
        {
            this.layerStack.Pop(this);
        }

        /// <summary>
        /// Sets the background of behaviour <see cref="AnnotationLayerBehaviour"/>.
        /// </summary>
        /// <param name="texture">
        /// The texture.
        /// </param>
        public void SetBackground(Texture2D texture)
        {
            this.behaviour.SetBackground(texture);
        }

        /// <summary>
        /// Gets the background of behaviour <see cref="AnnotationLayerBehaviour"/>.
        /// </summary>
        /// <returns>
        /// The <see cref="Texture2D"/>.
        /// </returns>
        public Texture2D GetBackground()
        {
            return this.behaviour.GetBackground();
        }

        /// <summary>
        /// creates a screenshot.
        /// </summary>
        /// <param name="dest">
        /// The destination should a screenshot saved <see cref="Texture2D"/>.
        /// </param>
        /// <param name="screenshotFinished">
        /// The screenshot finish callback for anything happens after the screenshot is taken.
        /// </param>
        public void CreateScreenshot(Texture2D dest, BlitOnPrerender.ScreenshotReadyDelegate screenshotFinished)
        {
            this.behaviour.SaveScreenshot(dest, screenshotFinished);
        }

        public override void OnFadeInStart()
        {
            base.OnFadeInStart();
            // Subscribed on every fade-in and removed in OnFadeOutEnd; the two calls must stay
            // paired, or the handler runs more than once.
            this.behaviour.TransitionOut.ProjectionTransitionUpdateEvent += this.HandleProjectionTransitionUpdate;
            // Show already pushed a header. It is taken off during the transition and pushed again
            // in OnFadeInEnd.
            if (this.headerController != null)
            {
                this.setup.MagicLensApp.Header.Pop(this.headerController);
                this.headerController = null;
            }
        }

        /// <inheritdoc />
        public override void OnFadeInEnd()
        {
            base.OnFadeInEnd();
            this.SetupHeaderController();
        }

        /// <inheritdoc />
        public override void OnFadeOutStart()
        {
            base.OnFadeOutStart();

            if (this.headerController != null)
            {
                this.setup.MagicLensApp.Header.Pop(this.headerController);
                this.headerController = null;
            }
        }

        /// <inheritdoc />
        public override void OnFadeOutEnd()
        {
            base.OnFadeOutEnd();

            // The footer is released only at the end of the fade-out, so it stays in place while
            // the layer fades.
            if (this.footerController != null)
            {
                this.setup.MagicLensApp.Footer.Pop(this.footerController);
                this.footerController = null;
            }

            // Unsubscribes the handler added in OnFadeInStart.
            this.behaviour.TransitionOut.ProjectionTransitionUpdateEvent -= this.HandleProjectionTransitionUpdate;
        }

        protected override IMLLayerTransition SetupTransition()
        {
            // Assigns behaviour here as well, so the transitions can be built whenever this runs.
            this.behaviour = (AnnotationLayerBehaviour)this.baseBehaviour;
            return new TransitionInOut(this.behaviour.TransitionIn, this.behaviour.TransitionOut);
        }

        protected override void SetupUnityLayers()
        {
            // One Unity layer is acquired; it is shared by camera 0 and this behaviour's
            // GameObject.
            this.unityLayers = this.layerStack.AcquireUnityLayers(1);
            this.SetupUnityLayers(this.Cameras[0], this.baseBehaviour.gameObject, this.unityLayers[0]);
        }

        private void SetupHeaderController()
        {
            // The null check keeps a single header pushed, because Show and OnFadeInEnd both call
            // this.
            if (this.headerController == null)
            {
                this.headerController = this.setup.MagicLensApp.Header.AcquireHeaderController();
                this.headerController.HideTrackerButton();
                this.headerController.HideViewMenuButton();
                this.headerController.HideMagicLensMenuButton();
                this.setup.MagicLensApp.Header.Push(this.headerController);
            }
        }

        private void HandleProjectionTransitionUpdate(object sender, ProjectionTransitionEventArgs e)
        {
            // The projection is reset before each update, so the TRS matrix applies to the base
            // projection instead of compounding frame after frame.
            this.Cameras[0].ResetProjectionMatrix();
            this.Cameras[0].projectionMatrix = e.TRSMatrix * this.Cameras[0].projectionMatrix;
        }
    }
}
