namespace Lorsavo.MagicLens.MLC.Browser {
    /// <summary>
    /// The file browser class.
    /// </summary>
    public class FileBrowser {
        /// <summary>
        /// Gets or sets the controller.
        /// </summary>
        public FileBrowserController Controller { get; set; }

        /// <summary>
        /// Initialize the specified magicLensApp.
        /// </summary>
        /// <param name="magicLensApp">Magic lens app.</param>
        public void Initialize(MagicLensApp magicLensApp) {
            // Controller must be set before Initialize, Show or Hide; each call goes straight to
            // it and throws if it is null.
            this.Controller.Initialize (this, magicLensApp);
        }

        /// <summary>
        /// Show this file browser.
        /// </summary>
        public void Show() {
            this.Controller.Show ();
        }

        /// <summary>
        /// Hide this file browser.
        /// </summary>
        public void Hide() {
            this.Controller.Hide ();
        }
    }
}
