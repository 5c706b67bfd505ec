using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.MLC.Annotation;
using Lorsavo.MagicLens.MLC.UI;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.MLC.Session;
using Lorsavo.MagicLens.MLC;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Functions associated with the base UI layer 
/// </summary>
public class UILayer : MLLayerBase {
	protected UILayerBehaviour uiLayerBehaviour;

    public Canvas CustomUICanvas {
        get { return uiLayerBehaviour.CustomUICanvas; }
    }

    /// <summary>
    /// Initlizes the UI Layer with a layerStack and baseBehaviour
    /// </summary>
    /// <param name="layerStack">layerStack</param>
    /// <param name="baseBehaviour">baseBehaviour</param>
    public override void InitializeLayer(MLLayerStack layerStack, MLLayerBaseBehaviour baseBehaviour)
    {
        this.layerStack = layerStack;
        this.baseBehaviour = baseBehaviour;

        // The layer starts disabled.
        EnableLayer(false);
        transition = SetupTransition();
        // uiLayerBehaviour stays null when baseBehaviour is not a UILayerBehaviour, and the
        // Connect, Switch and loading methods need it set.
        uiLayerBehaviour = baseBehaviour as UILayerBehaviour;
    }
    /// <summary>
    /// Assigns a background recieved a pram
    /// </summary>
    /// <param name="background">texture</param>
    /// <param name="alpha">float</param>
    /// <param name="color">colour</param>
    public override void SetBackground(Texture background, float alpha, Color color)
    {
        UILayerBehaviour uiBehaviour = baseBehaviour as UILayerBehaviour;
        uiBehaviour.SetBackground(background);
    }
    /// <summary>
    /// connects the Main Menu
    /// </summary>
    /// <param name="menu">menu</param>
    public void ConnectMLMenu(MLMenu menu) {
		// SetMenuBehaviour creates and fills the hierarchical menu, so this must run before the
		// menu is shown.
		menu.SetMenuBehaviour(uiLayerBehaviour.MagicLensMenu);
	}
    /// <summary>
    /// conencts the header
    /// </summary>
    /// <param name="header">header menu</param>
    public void ConnectHeader(MLHeaderBar header) {
		header.SetHeaderMenu(uiLayerBehaviour.HeaderMenu);
	}
    /// <summary>
    /// colonnects the footer
    /// </summary>
    /// <param name="footer">footer menu</param>
    public void ConnectFooter(MLFooterBar footer) {
		footer.SetFooterBarBehaviour(uiLayerBehaviour.FooterBarBehaviour);
	}

	public void ConnectViewMenu(MLViewMenu viewMenu) {
		viewMenu.SetViewMenu(uiLayerBehaviour.ViewMenu);
	}

    /// <summary>
    /// shows the Annotation mode menu , and hides the Main Menu
    /// </summary>
	public void SwitchToAnnotations() {
		// The annotation menu is shown and opened before the main menu is hidden. SwitchToMainMenu
		// undoes these steps in reverse order.
		uiLayerBehaviour.AnnotationMenu.Show();
		uiLayerBehaviour.AnnotationMenu.Open();
		uiLayerBehaviour.MagicLensMenu.HierarchicalMenu.HideMenu();
	}
    /// <summary>
    /// shoes the Main Menu and hides the anoation mode menu
    /// </summary>
	public void SwitchToMainMenu() {
		uiLayerBehaviour.MagicLensMenu.HierarchicalMenu.ShowMenu();
		uiLayerBehaviour.AnnotationMenu.Close();
		uiLayerBehaviour.AnnotationMenu.Hide();
	}
    /// <summary>
    /// Shows the loading screen
    /// </summary>
	public void ShowLoadingScreen() {
		uiLayerBehaviour.LoadingBehaviour.Show();
	}
    /// <summary>
    /// Hides the loading screen
    /// </summary>
	public void HideLoadingScreen() {
		uiLayerBehaviour.LoadingBehaviour.Hide();
	}

    /// <summary>
    /// intilize the idle transition
    /// </summary>
    /// <returns>transition</returns>
    protected override IMLLayerTransition SetupTransition() {
		return new IdleTransition();
	}

    /// <summary>
    /// Intilizes unity layers
    /// </summary>
	protected override void SetupUnityLayers() {
		// Two Unity layers are acquired once and reused on later calls.
		if (unityLayers == null)
		{
			unityLayers = layerStack.AcquireUnityLayers(2);
		}

        // Layer 0 goes to the UI canvas and layer 1 to the custom canvas, each through its
        // canvas's world camera.
        SetupUnityLayers(uiLayerBehaviour.UICanvas.worldCamera, uiLayerBehaviour.UICanvas.gameObject, unityLayers[0], true);
        SetupUnityLayers(uiLayerBehaviour.CustomUICanvas.worldCamera, uiLayerBehaviour.CustomUICanvas.gameObject, unityLayers[1], true);
    }
}
