/*
 * Drives a contact panel. The open and close buttons set Animator bools, and the URL buttons open
 * localized links. The open button is shown or hidden in a button group depending on which layer
 * type has faded in or is on top of the layer stack. Start fills the injected fields before
 * subscribing to screen changes and layer fade events, so every handler relies on Start having
 * run. Content is rescaled on each screen change against a fixed reference resolution.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.Core.MLLayerStack;

public class ContactScreenBehaviour : MonoBehaviour
{
    [SerializeField]
    private Button openContactsButton;

    [SerializeField]
    GuiButtonGroup guiButtonGroup;

    [SerializeField]
    private GameObject contactScreen;

    [SerializeField]
    private RectTransform[] contentTransform;

    [SerializeField]
	private Button[] closeButtons;

    // Original reference resolution of the app
    [SerializeField]
    Vector2 referenceResolution = new Vector2(2048, 1536);

    /// <summary>
    /// Found on a parent in Start; UpdateScaling reads its match value and reference resolution
    /// from it.
    /// </summary>
    private CanvasScaler canvasScaler;

    /// <summary>
    /// Pairs a button with a localization key; the URL itself is looked up in the current text
    /// localizer at click time.
    /// </summary>
    [Serializable]
    private class OpenUrlButton
    {
        [SerializeField]
        private string urlId;

        [SerializeField]
        private Button button;

        private ILocalizationManager localizationManager;

        public Button Button { get { return button; } }

        /// <summary>
        /// Must run before the button is clicked, because OpenUrl uses the stored manager; Start
        /// calls it for each entry.
        /// </summary>
        public void Init(ILocalizationManager lm)
        {
            localizationManager = lm;
            button.onClick.AddListener(OpenUrl);
        }

        public void OpenUrl()
        {
            // The URL is opened inside the callback handed to OnResolved, not directly in this
            // method.
            localizationManager.GetCurrentTextLocalizer().OnResolved((localizer) =>
            {
                Application.OpenURL(localizer.GetText(urlId));
            });
        }
	}

    [SerializeField]
    private OpenUrlButton[] openUrlButtons;

    private Animator animator;

    [Inject]
    protected ILocalizationManager localizationManager;
    [Inject]
    protected IUnityProvider unityProvider;
    [Inject]
    protected LayerStackManager layerStackManager;

    // Maps from layer type to visibility state
    private Type[] visibleInLayers =
    {
        typeof (MainMenuLayer),
        typeof (ARSceneLayer),
        typeof (VRSceneLayer),
        typeof (SlideshowLayer),
        typeof (Lorsavo.MagicLens.MLC.Browser.FileBrowserLayer)
    };

    private void Start()
    {
        // Fills the [Inject] fields that everything below uses.
        IoCContainer.Instance.BuildUp(this);

        contactScreen.SetActive(false);

        animator = GetComponent<Animator>();

        // Add event listeners
        openContactsButton.onClick.AddListener(OpenContacts);
        foreach (var button in closeButtons)
            button.onClick.AddListener(CloseContacts);

        foreach (var button in openUrlButtons)
            button.Init(localizationManager);

        canvasScaler = GetComponentInParent<CanvasScaler>();

        // UpdateScaling for orientation change
        unityProvider.ScreenChangedEvent -= HandleOrientationChanged;
        unityProvider.ScreenChangedEvent += HandleOrientationChanged;

        // Update contact button visibility
        layerStackManager.LayerStack.LayerFadeInEndEvent -= HandleLayerFadeIn;
        layerStackManager.LayerStack.LayerFadeInEndEvent += HandleLayerFadeIn;

        layerStackManager.LayerStack.LayerFadeOutEndEvent -= HandleLayerFadeOut;
        layerStackManager.LayerStack.LayerFadeOutEndEvent += HandleLayerFadeOut;

        // Update for the initial layerStack state
        var topLayer = layerStackManager.LayerStack.Peek();
        // If Peek gives null, the button keeps its current state until the first fade event.
        if (topLayer != null)
        {
            UpdateButton(topLayer);
        }

        UpdateScaling();

        guiButtonGroup.AddButton(openContactsButton, false);
    }

    private bool IsVisible(IMLLayer layer)
    {
        // Check if layer is found in visible layers list
        foreach (var l in visibleInLayers)
        {
            // Types must match exactly, so a subclass of a listed layer counts as not visible; a
            // null layer yields null and matches none.
            if (layer?.GetType() == l)
                return true;
        }

        return false;
    }

    private void UpdateButton(IMLLayer layer)
    {
        if (IsVisible(layer))
            guiButtonGroup.ShowButton(openContactsButton);
        else
            guiButtonGroup.HideButton(openContactsButton);
    }

    /// <summary>
    /// Uses the current top of the stack rather than the layer carried in the event.
    /// </summary>
    private void HandleLayerFadeOut(object sender, MLLayerStack.LayerStackArgs e)
    {
        // Update visibility with the last layer after fading
        UpdateButton(layerStackManager.LayerStack.Peek());
    }

    private void HandleLayerFadeIn(object sender, MLLayerStack.LayerStackArgs e)
    {
        // Update visibility with just push layer
        UpdateButton(e.Layer);
    }

    /// <summary>
    /// Blends the width and height ratios of the canvas reference resolution to the fixed one. For
    /// example, 1024x768 with match 0.5 gives ratios 0.5 and 0.5 and a scale of 0.5. With 2048x768
    /// and match 1, only the height ratio 0.5 counts.
    /// </summary>
    private void UpdateScaling()
    {
        float match = canvasScaler.matchWidthOrHeight;

        // Current Canvas resolution
        Vector2 currentRes = canvasScaler.referenceResolution;

        Vector2 norm = new Vector2(currentRes.x / referenceResolution.x, currentRes.y / referenceResolution.y);

        // Match 0 uses only the width ratio, match 1 only the height ratio, and values in between
        // mix the two linearly.
        var usedScale = Vector2.Dot(new Vector2(1 - match, match), norm);

        var scale = usedScale * Vector3.one;

        // Update scaleing
        foreach (var t in contentTransform)
            t.localScale = scale;
    }

    private void HandleOrientationChanged(object sender, ScreenEventArgs e)
    {
        UpdateScaling();
    }
	 
	/// <summary>
	/// Resets both bools so neither stays set after closing.
	/// </summary>
	public void CloseContacts()
    {
        animator.SetBool("visible", false);
        animator.SetBool("imprint", false);
	}
	
	public void OpenContacts()
	{
		animator.SetBool("visible", true);
	}

    public void ShowImprint()
    {
        animator.SetBool("imprint", true);
    }

	public void CloseImprint()
	{
		animator.SetBool("imprint", false);
	}
}
