using System;
using Lorsavo.MagicLens.MLC.Session;
using Lorsavo.MagicLens.MLC.Localization;
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.Tracker;
using Lorsavo.MagicLens.MLC.Pin;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.UI {

	/// <summary>
	/// Main Menu with connection to Scripts/MLC/UI/MLMenuBehaviour.cs. 
	/// This contains all the code for the main functionallity of the main menu.
	/// Providing various options such as:
	/// File Browser
	/// Session recording
	/// Meeting Notes
	/// Home
	/// Login
	/// </summary>
	public class MLMenu {
		/// <summary>
		/// Raised by BackToHome before the layer stack is unwound.
		/// </summary>
		public event EventHandler HomeButtonEvent;

   		private MLMenuBehaviour menuBehaviour;
		private HierarchicalMenu hierarchicalMenu;
		private IMagicLensSetup magicLensSetup;
		private ITracker tracker;
		private LayerStackManager layerStackManager;
		private ISessionManager sessionManager;
		private ILocalizationManager localizationManager;
        private HistoryStack historyStack;

		private HierarchicalMenuItem fileBrowserMenuItem;
		private HierarchicalMenuItem sessionMenuItem;
		private HierarchicalMenuItem languageMenuItem;
		private HierarchicalMenuItem switchUserMenuItem;
		private HierarchicalMenuItem meetingNotesMenuItem;
		private HierarchicalMenuItem togglePinMenuItem;
		private HierarchicalMenuItem closeAppMenuItem;
		private HierarchicalMenuItem settingsMenuItem;

		/// <summary>
      /// Default Constructor
      /// </summary>
      /// <param name="magicLensSetup">Magic Lens Setup</param>
      /// <param name="tracker">Target Tracker</param>
      /// <param name="layerStackManager">layerStackManager who controls the UI Layer</param>
      /// <param name="sessionManager">Session Recording Manager</param>
      /// <param name="localizationManager">Localization Manager</param>
      /// <param name="historyStack">Scene and View History Stack</param>
      public MLMenu(IMagicLensSetup magicLensSetup, ITracker tracker, LayerStackManager layerStackManager, ISessionManager sessionManager, ILocalizationManager localizationManager, HistoryStack historyStack) {
			// The menu UI cannot be used until SetMenuBehaviour supplies the behaviour and the
			// hierarchical menu.
			this.magicLensSetup = magicLensSetup;
			this.tracker = tracker;
			this.layerStackManager = layerStackManager;
			this.sessionManager = sessionManager;
			this.localizationManager = localizationManager;
            this.historyStack = historyStack;
		}

		protected HierarchicalMenu HierarchicalMenu {
			get { return hierarchicalMenu; }
		}

        /// <summary>
        /// Gets the menuBehaviour
        /// </summary>
        protected MLMenuBehaviour MenuBehaviour {
			get { return menuBehaviour; }
		}
        /// <summary>
        /// Gets the magicLensSetup
        /// </summary>
		protected IMagicLensSetup MagicLensSetup {
			get { return magicLensSetup; }
		}

        /// <summary>
        /// Transform of the fileBrowserMenuItem
        /// </summary>
        public RectTransform FileBrowserTransform
		{
			// fileBrowserMenuItem stays null unless the file browser was enabled when the items
			// were built.
			get	{ return fileBrowserMenuItem.RectTransform; }
		}
        /// <summary>
        /// Transform of the LanguageMenuTransform
        /// </summary>
		public RectTransform LanguageMenuTransform
		{
			// languageMenuItem stays null unless the language menu was enabled when the items were
			// built.
			get	{ return languageMenuItem.RectTransform; }
		}
        /// <summary>
        /// Transform of the MeetingNotesTransform
        /// </summary>
		public RectTransform MeetingNotesTransform
		{
			// meetingNotesMenuItem stays null unless session recording was enabled when the items
			// were built.
			get	{ return meetingNotesMenuItem.RectTransform; }
		}

        /// <summary>
        /// sets the menu behaviour and intilizies the hierarchical menu
        /// </summary>
        /// <param name="menuBehaviour">menuBehaviour which is Scripts/MLC/UI/MLMenuBehaviour.cs</param>
        public void SetMenuBehaviour(MLMenuBehaviour menuBehaviour) {
			// hierarchicalMenu must be assigned before InitializeHierarchicalMenu, which adds the
			// items to it. Reading menuBehaviour.HierarchicalMenu creates the menu instance on
			// first access, even when the ML menu is disabled.
			this.menuBehaviour = menuBehaviour;
			this.hierarchicalMenu = menuBehaviour.HierarchicalMenu;
			if (this.MagicLensSetup.MagicLensApp.EnableMLMenu) {
				InitializeHierarchicalMenu();
			} else {
				this.menuBehaviour.MagicLensMenuButton.gameObject.SetActive(false);
			}
		}
        /// <summary>
        /// shows the ml menu
        /// </summary>
		public void Show()
		{
			hierarchicalMenu.ShowMenu();
        }
        /// <summary>
        /// hides the ml menu
        /// </summary>
		public void Hide()
		{
			hierarchicalMenu.HideMenu();
		}
        /// <summary>
        /// go back to the Home
        /// </summary>
		public void BackToHome()
		{
			// Listeners are notified before any layer is popped.
			OnHomeButtonEvent();
			// Pop all layers except the first (default) one from the stack
			IMLLayer[] layers = layerStackManager.LayerStack.Layers;
			// The array is read once, so popping does not change the bound. For 4 layers the loop
			// pops 3 times, and with 0 or 1 layers it pops none.
			for (int i = 0; i < layers.Length - 1; i++)
			{
				layerStackManager.LayerStack.Pop();
			}

			hierarchicalMenu.HideMenu();
		}

		/// <summary>
		/// Virtual, so a subclass can choose which items are built. It runs after the menu width is
		/// set and before the layer events are registered.
		/// </summary>
		protected virtual void InitializeMenuItems() {
			AddHomeMenuItem();	
			AddSessionRecordingMenuItem();
			AddLanguageMenuItem();
            AddFileBrowserMenuItem();
            AddAnnotationMenuItem();
            AddMeetingNotesMenuItem();
			AddSettingsMenuItem();
			AddTogglePinMenuItem();

			if (magicLensSetup.UseLoginService) {
				AddSwitchUserMenuItem();
			}

            if (MagicLensSetup.MagicLensApp.EnableCloseButton)
            {
                AddCloseAppMenuItem();
            }
        }

		/// <summary>
        /// intilizes the hierarchicalMenu.AddMenuItem call
        /// </summary>
        protected void AddHomeMenuItem() {
			hierarchicalMenu.AddMenuItem(menuBehaviour.HomeSprite, BackToHome);
		}
        /// <summary>
        /// checks the Magic Lens App is enabled for session recording and intilzes the hierarchicalMenu.AddMenuItem call
        /// </summary>
		protected void AddSessionRecordingMenuItem() {
			MagicLensApp magicLensApp = magicLensSetup.MagicLensApp;
			// When recording is off, sessionMenuItem stays null, and UpdateSessionUI must not be
			// reached.
			if (magicLensApp.EnableSessionRecording == false) {
				return;
			}
			sessionMenuItem = hierarchicalMenu.AddMenuItem(menuBehaviour.SessionStartSprite, ToggleSessionStartSave);
			// Sets the icon to match a session that may already be running.
			UpdateSessionUI();
		}
        /// <summary>
        /// checks the Magic Lens App is enabled for Language and generats the langauge menu
        /// </summary>
        protected void AddLanguageMenuItem() {
			MagicLensApp magicLensApp = magicLensSetup.MagicLensApp;

			// if we need to enable language changes, add menu
			if (magicLensApp.EnableLanguageMenu == false) {
				return;
			}

			// remove old eventhandlers to prevent duplicates
			localizationManager.LanguageChangedEvent -= HandleLanguageChangedEvent;
			// The handler is attached only on this path, and every branch below creates
			// languageMenuItem, which UpdateLanguage relies on.
			localizationManager.LanguageChangedEvent += HandleLanguageChangedEvent;

			// languages off only selectable
			if (magicLensApp.Languages.Count <= 1) {
				languageMenuItem = hierarchicalMenu.AddMenuItem();
				languageMenuItem.SetItemLabel(magicLensApp.DefaultLanguage.ToUpperInvariant(), false);
				languageMenuItem.Label.alignment = TextAnchor.MiddleCenter;
			}
			// dialog
			else if (magicLensApp.UseLanguageDialog) {
				languageMenuItem = hierarchicalMenu.AddMenuItem( () => {
					magicLensApp.LanguageSelectorPopup.Show();
				});

				languageMenuItem.SetItemLabel(magicLensApp.DefaultLanguage.ToUpperInvariant(), false);
				languageMenuItem.Label.alignment = TextAnchor.MiddleCenter;
			}
			// if we have multiple languages, we add a submenu
			else {
				languageMenuItem = hierarchicalMenu.AddSubMenu();
				languageMenuItem.SetItemLabel(magicLensApp.DefaultLanguage.ToUpperInvariant(), false);
				languageMenuItem.Label.alignment = TextAnchor.MiddleCenter;

				foreach (Language language in magicLensApp.Languages) {
					// Each closure captures its own code, so each sub item switches to its own
					// language.
					string languageCode = language.Code;
					HierarchicalMenuItem subLanguageMenuItem = hierarchicalMenu.AddSubMenuItem(languageMenuItem, () => {
						localizationManager.SetLanguage(languageCode);
					});
				
					subLanguageMenuItem.SetItemLabel(languageCode.ToUpperInvariant(), false);
					subLanguageMenuItem.Label.alignment = TextAnchor.MiddleCenter;
				}

			}
		}
        /// <summary>
        /// checks the Magic Lens App for FileBrowser and initlizes the FileBrowserMenuItem
        /// </summary>
		protected void AddFileBrowserMenuItem() {
			MagicLensApp magicLensApp = magicLensSetup.MagicLensApp;
			if (magicLensApp.EnableFileBrowser) {
				fileBrowserMenuItem = hierarchicalMenu.AddMenuItem(menuBehaviour.FileBrowserSprite, OpenFileBrowser);
            }
		}
        /// <summary>
        /// checks the Magic Lens App for Annoatition and intilizes the hierarchicalMenu.AddMenuItem call
        /// </summary> 
		protected void AddAnnotationMenuItem() {
			MagicLensApp magicLensApp = magicLensSetup.MagicLensApp;
			if (magicLensApp.EnableAnnotation) {
                hierarchicalMenu.AddMenuItem(menuBehaviour.AnnotationSprite, OpenAnnotation);
            }
		}
        /// <summary>
        /// intilizes the hierarchicalMenu.AddMenuItem call
        /// </summary>
		protected void AddSwitchUserMenuItem() {
			switchUserMenuItem = hierarchicalMenu.AddMenuItem(menuBehaviour.SwitchUserSprite, OpenLoginScreen);
        }
        /// <summary>
        /// checks the magic lens app for session recording and intilizes the hierarchicalMenu.AddMenuItem call
        /// </summary>
		protected void AddMeetingNotesMenuItem() {
			MagicLensApp magicLensApp = magicLensSetup.MagicLensApp;
			// Meeting notes follow the session recording flag and have no flag of their own.
			if (magicLensApp.EnableSessionRecording) {
				meetingNotesMenuItem = hierarchicalMenu.AddMenuItem(menuBehaviour.MeetingsNotesSprite, OpenMeetingNotes);
			}
		}
        /// <summary>
        /// checks the magic lens app for enable pin and intilizes the hierarchicalMenu.AddMenuItem call
        /// </summary>
        protected void AddTogglePinMenuItem() {
			MagicLensApp magicLensApp = magicLensSetup.MagicLensApp;
			if (magicLensApp.EnablePin) {
				// After this, only TogglePin changes the icon.
				togglePinMenuItem =	hierarchicalMenu.AddMenuItem(menuBehaviour.PinDisabledSprite,TogglePin);
			}
		}
        /// <summary>
        /// intilizes the close app hierarchicalMenu.AddMenuItem call
        /// </summary>
        protected void AddCloseAppMenuItem() {
			closeAppMenuItem = hierarchicalMenu.AddMenuItem(menuBehaviour.CloseAppSprite, CloseApp);
		}
        /// <summary>
        /// intilizes the hierarchicalMenu.AddMenuItem call
        /// </summary>
        protected void AddSettingsMenuItem() {
			settingsMenuItem = hierarchicalMenu.AddMenuItem(menuBehaviour.SettingsSprite, OpenSettings);
		}

		private void InitializeHierarchicalMenu() {
			CreateHierarchicalMenu();
			InitializeMenuItems();
			RegisterLayerEvents();
		}
        /// <summary>
        /// Create the hierarchical menu intilizes the SetWidth and SetAnchorWidth based off menuBehaviour.MagicLensMenuButton rect.width
        /// </summary>
		private void CreateHierarchicalMenu()
		{
			// The menu and its anchor both take the width of the menu button.
			float width = menuBehaviour.MagicLensMenuButton.GetComponent<RectTransform>().rect.width;
			hierarchicalMenu.SetWidth(width);
			hierarchicalMenu.SetAnchorWidth(width);	
		}

		private void RegisterLayerEvents() {
			// Remove, then add, so calling this again does not double the handlers.
			layerStackManager.LayerStack.LayerFadeInEndEvent -= HandleLayerFadeInEnd;
			layerStackManager.LayerStack.LayerFadeInEndEvent += HandleLayerFadeInEnd;

			layerStackManager.LayerStack.LayerFadeOutEndEvent -= HandleLayerFadeOutEnd;
			layerStackManager.LayerStack.LayerFadeOutEndEvent += HandleLayerFadeOutEnd;
		}

		/// <summary>
        /// Switches to annotation mode calling magicLensSetup.MagicLensApp.SwitchToAnnotationMode();
        /// </summary>
        private void OpenAnnotation() {
			magicLensSetup.MagicLensApp.SwitchToAnnotationMode();
			hierarchicalMenu.HideMenu();
		}

		/// <summary>
        /// shows the filebrowser
        /// </summary>
		private void OpenFileBrowser() {
			magicLensSetup.MagicLensApp.FileBrowser.Show();
			hierarchicalMenu.HideMenu();
		}

		private void OpenLoginScreen() {
			magicLensSetup.RefreshUserAuthentication();
		}

		private void OpenMeetingNotes() {
			magicLensSetup.MagicLensApp.MeetingNotes.Show();
		}

		private void TogglePin()
		{
			PinManager pinManager = magicLensSetup.MagicLensApp.Controller.PinManager;
			pinManager.Enabled = !pinManager.Enabled;
			togglePinMenuItem.SetItemIcon(pinManager.Enabled ? menuBehaviour.PinEnabledSprite : menuBehaviour.PinDisabledSprite);
		}

		private void CloseApp() {
			Application.Quit();
		}

		private void OpenSettings() {
			magicLensSetup.MagicLensApp.SettingsScreen.Show();
		}
        /// <summary>
        /// Starts tracking or pauses tracking based off tracker Status
        /// </summary>
		public void ToggleTrackerStartPause() {
			// Any other status leaves the tracker untouched, and the menu is hidden either way.
			if (tracker.TrackerStatus == TrackerStatus.Tracking) {
				tracker.PauseTracking();
			}
			else if (tracker.TrackerStatus == TrackerStatus.Paused) {
				tracker.StartTracking();
			}

			hierarchicalMenu.HideMenu();
		}

		/// <summary>
        /// Starts or saves the current sesion based off sessionManager.CurrentSession
        /// </summary>
		private void ToggleSessionStartSave() {
			// With no session, one starts at once. While a session runs, the save dialog decides:
			// a new session starts only when isSave is true, and the icon is refreshed in both
			// cases.
			if (sessionManager.CurrentSession == null) {
				sessionManager.StartSession(magicLensSetup.MagicLensApp);
				UpdateSessionUI();
			}
			else {
				menuBehaviour.SaveDialog.Show((isSave) => {
					if (isSave) {
						sessionManager.StartSession(magicLensSetup.MagicLensApp);
					}
					UpdateSessionUI();
				}, sessionManager, layerStackManager, historyStack);
			}
		}

		private void HandleLanguageChangedEvent(ILocalizationManager lm, string languageCode) {
			UpdateLanguage(languageCode);
		}

		private void UpdateLanguage(string languageCode) {
			// Runs for any language change, including changes made outside this menu.
			languageMenuItem.SetItemLabel(languageCode.ToUpperInvariant(), false);
			hierarchicalMenu.HideSubMenu();
			hierarchicalMenu.HideMenu();
		}

		private void UpdateSessionUI() {
			if (sessionManager.CurrentSession == null) {
				// sessionMenuItem must already exist, which only happens when session recording is
				// enabled.
				sessionMenuItem.IconImage.sprite = menuBehaviour.SessionStartSprite;
			}
			else {
				sessionMenuItem.IconImage.sprite = menuBehaviour.SessionActiveSprite;
			}
		}

		private void HandleLayerFadeInEnd(object sender, MLLayerStack.LayerStackArgs e) {
		}

		private void HandleLayerFadeOutEnd(object sender, MLLayerStack.LayerStackArgs e) {
		}

        private void OnHomeButtonEvent()
        {
            // Copied to a local so a listener removed between the check and the call cannot leave
            // a null invocation.
            EventHandler handler = HomeButtonEvent;
            if (null != handler) handler(this, EventArgs.Empty);
        }
    }
}
