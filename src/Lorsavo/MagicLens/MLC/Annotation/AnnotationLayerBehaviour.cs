namespace Lorsavo.MagicLens.MLC.Annotation
{
    using Lorsavo.MagicLens.Core.MLLayerStack;
    using Lorsavo.MagicLens.MLC.Annotation;

    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;

    /// <summary>
    /// The annotation layer behaviour.
    /// </summary>
    public class AnnotationLayerBehaviour : MLLayerBaseBehaviour
    {
        /// <summary>
        /// The background image.
        /// </summary>
        [SerializeField]
        private RawImage imageBackground;

        /// <summary>
        /// The blit on prerenderer (creates a clean screenshot).
        /// </summary>
        [SerializeField]
        private BlitOnPrerender blitOnPrerender;

        /// <summary>
        /// The input module (draws on the screen).
        /// </summary>
        [SerializeField]
        private DrawInput inputModule;

        /// <summary>
        /// The output module (saves the draws).
        /// </summary>
        [SerializeField]
        private DrawOutput outputModule;

        /// <summary>
        /// The textbox manager.
        /// </summary>
        [SerializeField]
        private TextBoxManager textBoxManager;

        /// <summary>
        /// The transition in.
        /// </summary>
        [SerializeField]
        private BaseMonoBehaviourTransition transitionIn;

        /// <summary>
        /// The transition out.
        /// </summary>
        [SerializeField]
        private ProjectionTransition transitionOut;

        /// <summary>
        /// The canvas containing everything which lies above the background..
        /// </summary>
        [SerializeField]
        private Canvas canvas;

        /// <summary>
        /// The background texture.
        /// </summary>
        private Texture2D backgroundTexture;

        /// <summary>
        /// Gets the input module.
        /// </summary>
        public DrawInput Input
        {
            get { return this.inputModule; }
        }
        
        /// <summary>
        /// Gets the output module.
        /// </summary>
        public DrawOutput Output
        {
            get { return this.outputModule; }
        }

        /// <summary>
        /// Gets the texboxxmanager.
        /// </summary>
        public TextBoxManager TextBoxes
        {
            get { return this.textBoxManager; }
        }

        /// <summary>
        /// Gets the transitionIn.
        /// </summary>
        public IMLLayerTransition TransitionIn
        {
            get { return this.transitionIn; }
        }

        /// <summary>
        /// Gets the transitionOut.
        /// </summary>
        public ProjectionTransition TransitionOut
        {
            get { return this.transitionOut; }
        }
        
        /// <summary>
        /// The handle screenshot ready.
        /// </summary>
        /// <param name="texture">
        /// The texture.
        /// </param>
        private void HandleScreenshotReady(Texture2D texture)
        {
            // The texture is kept so the next CreateScreenshot reads into it instead of allocating
            // a new one.
            this.backgroundTexture = texture;
            this.SetBackground(texture);
            // Shows again the canvas that CreateScreenshot hid.
            this.canvas.gameObject.SetActive(true);
        }

        /// <summary>
        /// Creates a new screenshot..
        /// </summary>
        public void CreateScreenshot()
        {
            // Hide the canvas to eliminate all the normal UI elements which will be removed afterwards in the screenshot.
            this.canvas.gameObject.SetActive(false);

            // A before-render capture, so content drawn by the blit camera itself is excluded. On
            // the first call backgroundTexture is null, and BlitOnPrerender allocates a texture.
            this.blitOnPrerender.TakeScreenshot(this.HandleScreenshotReady, this.backgroundTexture, null, null);
        }

        /// <summary>
        /// Saves the screenshot.
        /// </summary>
        /// <param name="dest">
        /// Screenshot texture.
        /// </param>
        /// <param name="screenshotReady">
        /// The screenshot Ready.
        /// </param>
        public void SaveScreenshot(Texture2D dest, BlitOnPrerender.ScreenshotReadyDelegate screenshotReady)
        {
            // An after-render capture, so the drawn annotations are included; a null dest makes
            // BlitOnPrerender allocate a texture.
            this.blitOnPrerender.TakeScreenshot(null, null, screenshotReady, dest);
        }

        /// <summary>
        /// Sets a background.
        /// </summary>
        /// <param name="texture">
        /// The texture.
        /// </param>
        public void SetBackground(Texture2D texture)
        {
            this.imageBackground.texture = texture;
        }

        /// <summary>
        /// The get background.
        /// </summary>
        /// <returns>
        /// The <see cref="Texture2D"/>.
        /// </returns>
        public Texture2D GetBackground()
        {
            // A null texture passes through. A RawImage texture that is not a Texture2D throws
            // InvalidCastException.
            return (Texture2D)this.imageBackground.texture;
        }
    }
}
