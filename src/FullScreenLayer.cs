using Lorsavo.MagicLens.Core.BasicTypes;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.MLC.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The full screen layer.
/// </summary>
public class FullScreenLayer : MLLayerBase
{
    [Inject]
    protected IMagicLensSetup setup;

    FullScreenLayerBehaviour fullscreenBehaviour;

    IFooterBarController footerController;

    IHeaderBarController headerController;

    IViewMenuController viewMenuController;

    bool opened = false;


    private Vector2 sizeStart;
    private Vector2 sizeEnd;

    private float value;
    private Vector2 centerStart;
    private Vector2 centerEnd;


    /// <summary>
    /// Handles the <see cref="E:PointerUp"/> event.
    /// </summary>
    /// <param name="eventData">The <see cref="PointerEventData"/>.</param>
    public void OnPointerUp(PointerEventData eventData)
    {
        Hide();
    }

    /// <summary>
    /// Initializes the layer.
    /// </summary>
    /// <param name="layerStack">The layer stack.</param>
    /// <param name="baseBehaviour">The base behaviour.</param>
    public override void InitializeLayer(MLLayerStack layerStack, MLLayerBaseBehaviour baseBehaviour)
    {
        // Fills the [Inject] fields such as setup. ShowInternal dereferences setup, so this must
        // run before any Show.
        IoCContainer.Instance.BuildUp(this);

        base.InitializeLayer(layerStack, baseBehaviour);

        // The behaviour must be a FullScreenLayerBehaviour; any other type throws
        // InvalidCastException here.
        fullscreenBehaviour = (FullScreenLayerBehaviour)baseBehaviour;
        fullscreenBehaviour.LayerClickedEvent += HandleFullscreenBehaviourLayerClickedEvent;
    }

    /// <summary>
    /// Setups the transition.
    /// </summary>
    /// <returns>The <see cref="IMLLayerTransition"/>.</returns>
    protected override IMLLayerTransition SetupTransition()
    {
        return new IdleTransition();
    }

    /// <summary>
    /// Setups unity layers.
    /// </summary>
    protected override void SetupUnityLayers()
    {
        // Takes one Unity layer from the stack; index 0 is the only one used.
        unityLayers = layerStack.AcquireUnityLayers(1);

        SetupUnityLayers(Cameras[0], fullscreenBehaviour.gameObject, unityLayers[0], true);
    }

    /// <summary>
    /// Sets the background.
    /// </summary>
    /// <param name="background">The texture.</param>
    /// <param name="alpha">The alpha.</param>
    /// <param name="color">The color.</param>
    public override void SetBackground(Texture background, float alpha, Color color)
    {
    }

    /// <summary>
    /// Shows the layer.
    /// </summary>
    /// <param name="texture">The texture.</param>
    /// <param name="uvRect">The UV rect.</param>
    /// <param name="videoDimension">The video's <see cref="Dimension2i"/>.</param>
    /// <param name="start">The start <see cref="RectTransform"/>.</param>
    public void Show(Texture texture, Rect uvRect, Dimension2i videoDimension, RectTransform start)
    {
        fullscreenBehaviour.RawImage.texture = texture;
        fullscreenBehaviour.RawImage.uvRect = uvRect;
        ((NativeRawImage)fullscreenBehaviour.RawImage).SetTextureSize(videoDimension, true);
        fullscreenBehaviour.RawImage.SetVerticesDirty();
        
        ShowInternal();

        // These are the fallback values when the start rect cannot be measured. Start and end are
        // both the full GUI size at the origin, so the lerp holds still and there is no zoom.
        sizeStart = sizeEnd = new Vector2(Constants.GuiWidth, Constants.GuiHeight);
        centerEnd = centerStart = Vector2.zero;

        Bounds bounding = new Bounds();

        // On success the image grows from the start rect to full size. With a 200x100 start, a
        // 1200x800 GUI and value 0.5, sizeDelta is 700x450.
        if (start.CalculateAbsolutePosition(ref bounding))
        {
            Debug.LogWarning("Center:" + bounding);

            centerStart = bounding.center;

            // parent rect transform is stretched in anchors, so ignoring Z
            sizeStart = new Vector2(bounding.size.x, bounding.size.y);
            sizeEnd = new Vector2(Constants.GuiWidth, Constants.GuiHeight);
        }

        // Places the image on the start rect before the push. After that, the fade callbacks drive
        // value.
        value = 0;
        UpdateOutput();
        layerStack.Push(this);
    }

    /// <summary>
    /// Shows the layer.
    /// </summary>
    /// <param name="sprite">The sprite to show.</param>
    public void Show(Sprite sprite)
    {
        // Unlike the texture overload, this pushes first and leaves value and the RawImage rect as
        // they were last set.
        layerStack.Push(this);
        fullscreenBehaviour.Image.sprite = sprite;
        ShowInternal();
    }

    /// <summary>
    /// Hides the layer.
    /// </summary>
    public void Hide()
    {
        // Only pops the layer. The header, footer and view menu controllers are released in
        // OnFadeOutEnd through HideInternal.
        layerStack.Pop(this);
    }

    /// <summary>
    /// Called when fade out ended.
    /// </summary>
    public override void OnFadeOutEnd()
    {
        base.OnFadeOutEnd();

        HideInternal();
    }

    /// <summary>
    /// Sets the start <see cref="RectTransform"/>.
    /// </summary>
    /// <param name="rectTransform">The <see cref="RectTransform"/> such as a preview button.</param>
    public void SetStartRT(RectTransform rectTransform)
    {
    }

    void HandleFullscreenBehaviourLayerClickedEvent()
    {
        // Clicks while the layer is not open are ignored. This also stops a second Pop during
        // fade-out, because opened is only cleared in HideInternal.
        if (opened)
        {
            Hide();
        }
    }

    /// <summary>
    /// Vector2.Lerp clamps value to [0,1]. At 0 the image sits on the start rect and at 1 it fills
    /// the GUI.
    /// </summary>
    private void UpdateOutput()
    {   
        fullscreenBehaviour.RawImage.rectTransform.sizeDelta = Vector2.Lerp(sizeStart, sizeEnd, value);
        fullscreenBehaviour.RawImage.rectTransform.anchoredPosition = Vector2.Lerp(centerStart, centerEnd, value);
    }

    private void ShowInternal()
    {
        opened = true;

        // Controllers are acquired once and reused until HideInternal clears them.
        if (footerController == null)
        {
            footerController = setup.MagicLensApp.Footer.AcquireFooterController();
        }

        if (headerController == null)
        {
            headerController = setup.MagicLensApp.Header.AcquireHeaderController();
        }

        if(viewMenuController == null)
        {
            viewMenuController = setup.MagicLensApp.ViewMenu.AcquireViewMenuController();
        }

        setup.MagicLensApp.Footer.Push(footerController);
        setup.MagicLensApp.Header.Push(headerController);
        setup.MagicLensApp.ViewMenu.Push(viewMenuController);

        // Hide runs after Push. HeaderBarController.Hide only reaches its behaviour when that
        // controller is the current one.
        headerController.Hide();
        footerController.Hide();
        viewMenuController.Hide();

        setup.MagicLensApp.Menu.Hide();
    }

    private void HideInternal()
    {
        this.opened = false;

        // The null checks let this run even if ShowInternal never acquired a controller. Nulling
        // the fields makes the next Show acquire new ones.
        if (footerController != null)
        {
            setup.MagicLensApp.Footer.Pop(footerController);
            footerController = null;
        }

        if (headerController != null)
        {
            setup.MagicLensApp.Header.Pop(headerController);
            headerController = null;
        }

        if(viewMenuController != null)
        {
            setup.MagicLensApp.ViewMenu.Pop(viewMenuController);
            viewMenuController = null;
        }
    }

    public override void OnFadingIn(float value)
    {
        base.OnFadingIn(value);

        // The fade value drives both the black background alpha and the zoom.
        fullscreenBehaviour.Alpha = value;

        this.value = value;
        // The RawImage is disabled only at exactly 0.
        fullscreenBehaviour.RawImage.enabled = value > 0;
        UpdateOutput();
    }

    public override void OnFadingOut(float value)
    {
        base.OnFadingOut(value);

        fullscreenBehaviour.Alpha = value;

        this.value = value;
        // Uses the same mapping as fading in, so the image moves back toward the start rect as
        // value falls.
        fullscreenBehaviour.RawImage.enabled = value > 0;
        UpdateOutput();
    }
}
