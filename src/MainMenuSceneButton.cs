/*
 * A scene button that shows the scene's localised name and a masked thumbnail, and raises
 * ButtonClicked with itself as the sender when its UI Button is clicked. Setting Scene resolves
 * the label, and each language change resolves it again. The injected localization manager must be
 * present before either happens, which Initialize ensures and which is harmless to call more than
 * once. The Icon setter replaces the button's material copy each time, destroying the old one, and
 * OnDestroy releases the last copy.
 */
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Localization;
using System;
using UnityEngine;
using UnityEngine.UI;

using Text = UnityEngine.UI.Text;

public class MainMenuSceneButton : MonoBehaviour
{

    [Inject] protected ILocalizationManager localizationManager;


    [SerializeField]
    private Text text;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Button button;
    [SerializeField]
    private Texture Mask;

    public event EventHandler ButtonClicked;

    private Lorsavo.MagicLens.MLC.Scene scene;

    private Material iconMaterial;

    public Lorsavo.MagicLens.MLC.Scene Scene
    {
        get { return scene; }
        set
        {
            this.scene = value;
            LocalizeText();
        }
    }

    public Sprite Icon
    {
        set
        {
            DestroyIconMaterial();
            // The icon's material is copied so the mask and thumbnail apply to this button only.
            // The previous copy is destroyed first, so repeated sets do not pile up materials.
            iconMaterial = UnityEngine.Object.Instantiate<Material>(icon.material);
            iconMaterial.SetTexture("_MaskTex", Mask);
            iconMaterial.SetTexture("_MainTex", value.texture);

            if (icon != null)
            {
                icon.material = iconMaterial;
            }
        }
    }

    public void Initialize()
    {
        // Returns early when injection has already happened, so calls from both CreateButton and
        // Awake build up only once.
        if (this.localizationManager != null)
        {
            return;
        }

        Lorsavo.MagicLens.Core.IoC.IoCContainer.Instance.BuildUp(this);
    }

    private void Awake()
    {
        this.Initialize();
        this.localizationManager.LanguageChangedEvent += HandleLanguageChanged;
    }

    private void Start()
    {
        button.onClick.AddListener(HandleButtonClick);
    }

    private void OnDestroy()
    {
        this.localizationManager.LanguageChangedEvent -= HandleLanguageChanged;
        this.DestroyIconMaterial();
    }

    private void DestroyIconMaterial()
    {
        if (iconMaterial != null)
        {
            Destroy(iconMaterial);
            iconMaterial = null;
        }
    }

    private void LocalizeText()
    {
        // The label is written whenever the current text localizer resolves, using the scene's
        // name for both arguments.
        this.localizationManager.GetCurrentTextLocalizer().OnResolved((textLocalizer) =>
        {
            text.text = textLocalizer.GetText(scene.Name, scene.Name);
        });
    }

    private void HandleButtonClick()
    {
        // Copying the handler to a local variable means the null check and the call use the same
        // delegate even if a subscriber detaches in between.
        var handler = ButtonClicked;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    private void HandleLanguageChanged(ILocalizationManager sender, string languageCode)
    {
        this.LocalizeText();
    }
}
