/*
 * Instantiates a UI prefab under the app's custom UI canvas once the MagicLens app exists, either
 * at Start or when its loaded event fires. It then gives each ToggleLivestream in the new instance
 * the app's video link.
 */
using UnityEngine;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.IoC;

public class CustomUI : MonoBehaviour
{
  [Inject]
  protected IMagicLensSetup magicLensSetup;
  [Inject]
  protected LayerStackManager layerStackManager;
  [Inject]
  protected Lorsavo.MagicLens.Core.Tracker.ITracker tracker;

  [SerializeField]
  protected GameObject uiPrefab;

  private Canvas canvas;

  private GameObject uiGameObject;

  private IMLLayer currentLayer = null;

  private void Start()
  {
    IoCContainer.Instance.BuildUp(this);

    // If the app is not loaded yet, setup waits for the event; removing the handler first keeps it
    // from being added twice.
    if (magicLensSetup.MagicLensApp == null)
    {
      magicLensSetup.MagicLensAppLoadedEvent -= HandleMagicLensAppLoaded;
      magicLensSetup.MagicLensAppLoadedEvent += HandleMagicLensAppLoaded;
    }
    else
    {
      InitializeUI();
    }

  }

  void HandleMagicLensAppLoaded(object sender, System.EventArgs e)
  {
    InitializeUI();
  }

  private void InitializeUI()
  {
    var app = magicLensSetup.MagicLensApp;
    canvas = app.Controller.UILayer.CustomUICanvas;

    // Running again replaces the earlier instance instead of adding a second one.
    if (uiGameObject != null) Destroy(uiGameObject);
    uiGameObject = Instantiate(uiPrefab);
    uiGameObject.transform.SetParent(canvas.transform, false);
    foreach (ToggleLivestream toggle in uiGameObject.GetComponentsInChildren<ToggleLivestream>(true)) toggle.Link = app.ToggleVideoLink;
  }
}
