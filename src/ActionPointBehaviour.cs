/*
 * Drives a tappable action-point marker in the scene: a tap raises ActionPointClickedEvent, and
 * Show fades the marker between hidden and visible. The single field current, from 0 to 1, holds
 * the visibility, and UpdateOutput derives scale, spin speed and material alpha from it.
 * AnimationHelper moves current over time by calling UpdateValue by its name. Awake calls
 * Initialize, which injects dependencies through the IoC container, before it uses the
 * localization manager. The optional label text is stored as a localization key and re-localized
 * whenever the language changes.
 */
using System;
using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using UnityEngine;

public class ActionPointBehaviour : TapBehaviour
{
    [Inject]
    protected ILocalizationManager localizationManager;

    [SerializeField] private ActionPointTextLabel actionPointTextLabel;

    public event EventHandler ActionPointClickedEvent;
    public event EventHandler ActionPointFadedOutEvent;

    private float current;

    private float velocity = 20;

    private float originalScale = 1;

    private string labelText;
    private bool rotating;

    private const float hideVel = 100f;
    private const float showVel = 20f;
    private const float animationVel = 1f;

    [SerializeField]
    private Renderer[] renderers = new Renderer[0];
    [SerializeField]
    private Renderer[] rendererImages = new Renderer[0];

    /// <summary>
    /// Injection runs only while localizationManager is still null, so calling this both from Awake
    /// and from outside does not run BuildUp a second time.
    /// </summary>
    public void Initialize()
    {
        if (localizationManager != null)
        {
            return;
        }
        IoCContainer.Instance.BuildUp(this);
    }

    private void Awake()
    {
        Initialize();

        // The fully shown size is the object's starting x scale times originalScale. Only x is
        // read because UpdateOutput always applies a uniform scale.
        originalScale *= transform.localScale.x;

        // With current still 0 this shrinks the marker to scale 0.0001 and alpha 0, so it starts
        // hidden until Show is called.
        UpdateOutput();

        localizationManager.LanguageChangedEvent += HandleLanguageChanged;
    }

    /// <summary>
    /// Changes only the target size. It becomes visible the next time UpdateOutput runs, for
    /// example during a Show animation.
    /// </summary>
    public void MultiplyOriginalScale(float scale)
    {
        originalScale *= scale;
    }

    /// <summary>
    /// Renderer.material hands out a per-object material copy, which SetAlpha and SetTexture
    /// create. Those copies are destroyed here along with the object.
    /// </summary>
    private void OnDestroy()
    {
        localizationManager.LanguageChangedEvent -= HandleLanguageChanged;

        Log.InfoFormat("Destroy instantiated materials - renderes: {0} rendererImages: {1}", renderers.Length, rendererImages.Length);
        foreach (var renderer in renderers)
        {
            renderer.DestroyMaterials();
        }

        foreach (var renderer in rendererImages)
        {
            renderer.DestroyMaterials();
        }
    }

    private void Update()
    {
        if (rotating)
        {
            // velocity is in degrees per second and is set by UpdateOutput: 100 when hidden and 20
            // when fully shown.
            transform.Rotate(Vector3.up, Time.deltaTime * velocity);
        }
    }

    public override void OnTap(UnityEngine.EventSystems.PointerEventData eventData)
    {
        OnActionPointClicked();
    }

    private void OnActionPointClicked()
    {
        if (ActionPointClickedEvent != null)
        {
            ActionPointClickedEvent(this, EventArgs.Empty);
        }
    }

    private void OnActionPointFadedOut()
    {
        if (ActionPointFadedOutEvent != null)
        {
            ActionPointFadedOutEvent(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Activates the object first so the animation can run on it, and stops any running UpdateValue
    /// animation so two fades don't fight over current. A fade starts from the present value of
    /// current, so reversing mid-fade carries on from where it is. ActionPointFadedOutEvent fires
    /// only when hiding: at once when immediate, otherwise when the animation finishes. Hiding
    /// leaves the object active at near-zero scale.
    /// </summary>
    public void Show(bool show, bool immediate)
    {
        gameObject.SetActive(true);
        // The string must match the method name UpdateValue, which AnimationHelper calls. Renaming
        // that method breaks both this call and CreateVel.
        AnimationHelper.Stop(gameObject, "UpdateValue");

        AnimationHelper fadeAnimation = null;

        if (immediate)
        {
            UpdateValue(show ? 1 : 0);
        }
        else
        {
            fadeAnimation = AnimationHelper.CreateVel(gameObject, current, show ? 1 : 0, animationVel, "UpdateValue");
        }

        if (!show)
        {
            if (fadeAnimation != null)
            {
                fadeAnimation.SetHandlerFinished(() => OnActionPointFadedOut());
            }
            else
            {
                OnActionPointFadedOut();
            }
        }
    }

    public void SetTexture(Texture texture)
    {
        for (int i = 0; i < rendererImages.Length; i++)
        {
            rendererImages[i].material.mainTexture = texture;
        }
    }

    /// <summary>
    /// Looks up the label component among the children if none is assigned. Without a label
    /// component, an empty label is ignored and a non-empty one is logged as an error. A non-empty
    /// label is stored as the localization key and shown; an empty one hides the label object.
    /// </summary>
    public void SetLabel(string label)
    {
        if (actionPointTextLabel == null)
        {
            actionPointTextLabel = GetComponentInChildren<ActionPointTextLabel>();
        }

        if (actionPointTextLabel == null)
        {
            if (!string.IsNullOrEmpty(label))
            {
                Log.ErrorFormat("Can not find a TextMesh for the action-point with the label: '{0}'", label);
            }
            return;
        }

        if (!string.IsNullOrEmpty(label))
        {
            labelText = label;
            LocalizeText();
            actionPointTextLabel.gameObject.SetActive(true);
        }
        else
        {
            actionPointTextLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Replaces the serialized renderers with every renderer on this object and its children, so
    /// SetAlpha fades them all. If there is no collider, a box is sized from the combined bounds so
    /// that taps can hit the marker.
    /// </summary>
    public void AutoInit()
    {
        renderers = GetComponentsInChildren<Renderer>();
        var col = GetComponent<Collider>();
        if (col == null)
        {
            var nBounds = gameObject.CalculateBounds(false);
            if (!nBounds.IsEmpty)
            {
                var boxCol = gameObject.AddComponent<BoxCollider>();
                // Bounds are in world space, and the corners are converted to local space because
                // BoxCollider center and size are local. Example: local min (-1,0,-1) and max
                // (1,2,1) give center (0,1,0) and size (2,2,2).
                var minInLocal = transform.InverseTransformPoint(nBounds.Bounds.min);
                var maxInLocal = transform.InverseTransformPoint(nBounds.Bounds.max);

                boxCol.center = (minInLocal + maxInLocal) / 2f;
                boxCol.size = maxInLocal - minInLocal;
                Log.Warn("Autocreated bounds boxcollider for ActionPointBehaviour:" + boxCol.bounds);
            }
            else
            {
                Log.Error("Could not autocreate collider for ActionPointBehaviour, because no renderers found");
            }
        }
    }

    public void SetRandomStartRotation()
    {
        // Applies a random yaw between 0 and 360 degrees about the up axis, so several markers
        // don't spin in step.
        transform.Rotate(Vector3.up, UnityEngine.Random.value * 360.0f);
    }

    public void SetRotating(bool b)
    {
        rotating = b;
    }

    /// <summary>
    /// Each color is read, changed and written back because Color is a struct; the alpha of
    /// material.color can't be set in place.
    /// </summary>
    private void SetAlpha(float current)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            Color color = renderers[i].material.color;
            color.a = current;
            renderers[i].material.color = color;
        }
    }

    private void UpdateValue(float value)
    {
        current = value;
        UpdateOutput();
    }

    /// <summary>
    /// Example: current 0.5 with originalScale 2 gives a scale of about 1.0, a spin of 60 degrees
    /// per second and alpha 0.5. The lower scale bound is 0.0001 rather than 0.
    /// </summary>
    private void UpdateOutput()
    {
        transform.localScale = Vector3.one * Mathf.Lerp(0.0001f, originalScale, current);
        velocity = Mathf.Lerp(hideVel, showVel, current);
        SetAlpha(current);
    }

    /// <summary>
    /// Resolving the localizer may finish later, so the text is set inside the callback. The stored
    /// key is also the text that is looked up.
    /// </summary>
    private void LocalizeText()
    {
        if (string.IsNullOrEmpty(labelText) || actionPointTextLabel == null)
        {
            return;
        }

        localizationManager.GetCurrentTextLocalizer().OnResolved(
            (textLocalizer) =>
            {
                actionPointTextLabel.SetText(textLocalizer.GetText(labelText, labelText));
            });
    }

    private void HandleLanguageChanged(ILocalizationManager sender, string languageCode)
    {
        LocalizeText();
    }
}
