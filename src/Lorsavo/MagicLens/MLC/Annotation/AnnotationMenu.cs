namespace Lorsavo.MagicLens.MLC.Annotation
{
    using System;

    using Lorsavo.MagicLens.Core.IoC;
    using Lorsavo.MagicLens.Core.UnityUtils;
    using Lorsavo.MagicLens.MLC.UI;

    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// The annotation menu is a ui to select all different stuff of the annotation tool.
    /// </summary>
    public class AnnotationMenu : MonoBehaviour
    {
        /// <summary>
        /// The paint button.
        /// </summary>
        [SerializeField]
        private ButtonStyleActive buttonPaint;

        /// <summary>
        /// The delete button.
        /// </summary>
        [SerializeField]
        private ButtonStyleActive buttonDelete;

        /// <summary>
        /// The text button.
        /// </summary>
        [SerializeField]
        private ButtonStyleActive buttonText;

        /// <summary>
        /// The button for the colors.
        /// </summary>
        [SerializeField]
        private ButtonStyleActive[] buttonColorsStyleActive;

        /// <summary>
        /// The annotation manger.
        /// </summary>
        [Inject]
        protected AnnotationManager annotationManager;

        /// <summary>
        /// The canvas groups which contains all ui elements, which can be made visible / invisible.
        /// </summary>
        [SerializeField]
        private CanvasGroup canvasGroup;

        /// <summary>
        /// Gets the value.
        /// </summary>
        private float value;

        /// <summary>
        /// The sliding buttons.
        /// </summary>
        [SerializeField]
        private GuiSlider[] slidingButtons = new GuiSlider[0];

        /// <summary>
        /// The time open.
        /// </summary>
        [SerializeField]
        private float timeOpen = 0.5f;

        /// <summary>
        /// updates the button colors.
        /// </summary>
        private void UpdateButtonStates()
        {
            // only if colors and buttons are in sync with the constants do this loop else do nothing (set a breakpoint for debugging).
            if (this.buttonColorsStyleActive.Length == Constants.AnnotationColors.Length)
            {
                // set the color of the chosen button
                for (int i = 0; i < this.buttonColorsStyleActive.Length; i++)
                {
                    Color buttonColor = Constants.AnnotationColors[i];
                    // Exact Color equality: the color set on the manager must be the same constant
                    // value for its button to light up.
                    this.buttonColorsStyleActive[i].SetActive(this.annotationManager.colorCurrent == buttonColor);
                }
            }

            // Exactly one mode button is active.
            this.buttonPaint.SetActive(this.annotationManager.annotationMode == AnnotationManager.AnnotationMode.Paint);
            this.buttonDelete.SetActive(this.annotationManager.annotationMode == AnnotationManager.AnnotationMode.Delete);
            this.buttonText.SetActive(this.annotationManager.annotationMode == AnnotationManager.AnnotationMode.Text);
        }

        /// <summary>
        /// The start.
        /// </summary>
        private void Start()
        {
            // value starts at 0, so the menu starts invisible until Open animates it.
            this.UpdateOutput();
            for (int i = 0; i < this.slidingButtons.Length; i++)
            {
                // The buttons are staggered by 0.05 s each; for example index 3 starts 0.15 s
                // later.
                this.slidingButtons[i].SetDelay(0.05f * i);
            }

            // Injection must come before annotationManager is used below.
            IoCContainer.Instance.BuildUp(this);
            this.annotationManager.AnnotationStateChangedEvent += this.HandleAnnotationStateChangedEvent;
            this.buttonPaint.Button.onClick.AddListener(this.HandleButtonPaint);
            this.buttonDelete.Button.onClick.AddListener(this.HandleButtonDelete);
            this.buttonText.Button.onClick.AddListener(this.HandleButtonText);

            // only if colors and buttons are in sync with the constants do this loop else do nothing (set a breakpoint for debugging).
            if (this.buttonColorsStyleActive.Length == Constants.AnnotationColors.Length)
            {
                // set the color of all buttons. Identify the buttons by using the color value. Any index based logic will break in the future.
                for (int i = 0; i < this.buttonColorsStyleActive.Length; i++)
                {
                    Button button = this.buttonColorsStyleActive[i].GetComponent<Button>();
                    Image image = button.GetComponent<Image>();
                    // A local declared inside the loop, so each click handler captures its own
                    // color.
                    Color buttonColor = Constants.AnnotationColors[i];
                    image.color = buttonColor;
                    this.buttonColorsStyleActive[i].SetIconColor(buttonColor);

                    button.onClick.AddListener(
                        () =>
                            {
                                this.annotationManager.SetColor(buttonColor);

                                // set the annotationmode to paint if the delete mode is active when the user chooses a color.
                                if (this.annotationManager.annotationMode == AnnotationManager.AnnotationMode.Delete)
                                {
                                    this.annotationManager.SetMode(AnnotationManager.AnnotationMode.Paint);
                                }
                            });
                }
            }

            // Sets the initial states after subscribing, so later changes arrive through the
            // event.
            this.UpdateButtonStates();
        }

        /// <summary>
        /// Updates the visibility of the component(s).
        /// </summary>
        private void UpdateOutput()
        {
            this.canvasGroup.alpha = this.value;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        private void SetValue(float value)
        {
            // Open and Close pass this method's name as a string; keep them in step when renaming.
            this.value = value;
            this.UpdateOutput();
        }

        /// <summary>
        /// update the button colors.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments <see cref="EventArgs"/>.
        /// </param>
        private void HandleAnnotationStateChangedEvent(object sender, EventArgs e)
        {
            this.UpdateButtonStates();
        }

        /// <summary>
        /// Sets the annotation mode to paint.
        /// </summary>
        private void HandleButtonPaint()
        {
            this.annotationManager.SetMode(AnnotationManager.AnnotationMode.Paint);
        }

        /// <summary>
        /// Sets the annotation mode to delete.
        /// </summary>
        private void HandleButtonDelete()
        {
            this.annotationManager.SetMode(AnnotationManager.AnnotationMode.Delete);
        }

        /// <summary>
        /// Sets the annotation mode to text.
        /// </summary>
        private void HandleButtonText()
        {
            this.annotationManager.SetMode(AnnotationManager.AnnotationMode.Text);
        }

        /// <summary>
        /// Sets the background texture.
        /// </summary>
        /// <param name="background">
        /// The background <see cref="Texture"/>.
        /// </param>
        public void SetBackground(Texture background)
        {
        }

        /// <summary>
        /// Opens the menu and make all ui elements of it visible.
        /// </summary>
        public void Open()
        {
            // Stops a running open or close first. The new animation starts from the current
            // value, so an interrupted fade continues from its partial alpha.
            AnimationHelper.Stop(this.gameObject);
            var ah = AnimationHelper.CreateTimed(this.gameObject, this.value, 1f, this.timeOpen, "SetValue");
            // When no animation is created, the sliding buttons are not shown.
            if (ah != null)
            {
                ah.SetHandlerFinished(
                    () =>
                        {
                        // The sliding buttons appear only after the fade reaches full opacity.
                        for (int i = 0; i < this.slidingButtons.Length; i++)
                        {
                            this.slidingButtons[i].Show();
                        }
                    });
            }
        }

        /// <summary>
        /// closes the menu and makes all ui elements of it invisible.
        /// </summary>
        public void Close()
        {
            // The sliding buttons start hiding immediately, while the fade-out below waits 0.5 s.
            for (int i = 0; i < this.slidingButtons.Length; i++)
            {
                this.slidingButtons[i].Hide();
            }

            AnimationHelper.Stop(this.gameObject);
            var ah = AnimationHelper.CreateTimed(this.gameObject, this.value, 0f, this.timeOpen, "SetValue");
            if (ah != null)
            {
                ah.SetDelay(0.5f);
            }
        }

        /// <summary>
        /// hides the menu a call to <see cref="AnnotationMenu.Close"/>.
        /// </summary>
        public void Hide()
        {
            this.Close();
        }

        /// <summary>
        /// Shows the menu a call to <see cref="AnnotationMenu.Open"/>.
        /// </summary>
        public void Show()
        {
            this.Open();
        }
    }
}
