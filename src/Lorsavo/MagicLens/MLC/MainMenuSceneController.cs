namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Shows the main menu's scene buttons in the <see cref="MainMenuLayer"/>.
    /// </summary>
    public class MainMenuSceneController
    {
        private LayerStackManager layerStackManager;
        private MainMenuScene mainMenuScene;

        public MainMenuSceneController(LayerStackManager layerStackManager)
        {
            this.layerStackManager = layerStackManager;
        }

        /// <summary>
        /// The main menu's layer; scenes opened from the menu start their transition at its buttons.
        /// </summary>
        public MainMenuLayer Layer { get; private set; }

        public void Initialize(MainMenuScene mainMenuScene)
        {
            this.mainMenuScene = mainMenuScene;
            this.Layer = layerStackManager.AcquireLayer<MainMenuLayer>();
        }

        public void Show()
        {
            Layer.Show(mainMenuScene);
        }
    }
}
