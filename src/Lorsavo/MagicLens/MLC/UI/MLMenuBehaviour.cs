using UnityEngine;
using UnityEngine.UI;
using Lorsavo.MagicLens.Core.UnityUtils;

namespace Lorsavo.MagicLens.MLC.UI {
	/// <summary>
	/// Brehaviour with the actual UI and for the  main (container) menu.
	/// </summary>
	public class MLMenuBehaviour : MonoBehaviourWithLogger {
		/// <summary>
		/// Assigned in the Inspector and read by MLMenu when it builds its items.
		/// </summary>
		[SerializeField] private Button magicLensMenuButton;
		[SerializeField] private ToggleButtonIcon toggleButtonIcon;
		[SerializeField] private UILayerBehaviour uiLayerBehaviour;

		[SerializeField] private Sprite homeSprite;
		[SerializeField] private Sprite fileBrowserSprite;
		[SerializeField] private Sprite annotationSprite;
		[SerializeField] private Sprite sessionStartSprite;
		[SerializeField] private Sprite sessionActiveSprite;
		[SerializeField] private Sprite switchUserSprite;
		[SerializeField] private Sprite pinEnabledSprite;
		[SerializeField] private Sprite pinDisabledSprite;
		[SerializeField] private Sprite closeAppSprite;
		[SerializeField] private Sprite meetingsNotesSprite;
		[SerializeField] private Sprite settingsSprite;

		/// <summary>
		/// Replaced in Start by the GuiButtonGroup on the parent, so an Inspector value is not
		/// kept.
		/// </summary>
		[SerializeField] private GuiButtonGroup buttonGroup;

        private HierarchicalMenu magicLensMenu; 
		/// <summary>
		/// Created on first read, so reading this property can instantiate the menu.
		/// </summary>
		public HierarchicalMenu HierarchicalMenu {
			get {
				if (magicLensMenu == null) {
					magicLensMenu = CreateHierarchicalMenu();
				}
				return magicLensMenu;
			}
		}

		public Button MagicLensMenuButton {
			get { return magicLensMenuButton; }
		}
       
		public SaveDialog SaveDialog {
			get { return uiLayerBehaviour.SaveDialog; }
		}

        /// <summary>
        /// Gets the Home menu item sprite off the Inspector
        /// </summary>
		public Sprite HomeSprite {
			get { 	return homeSprite; }
		}
        /// <summary>
        /// Gets the file browser menu item sprite off the Inspector
        /// </summary>
		public Sprite FileBrowserSprite {
			get { 	return fileBrowserSprite; }
		}
        /// <summary>
        /// Gets the Annotation menu item sprite off the Inspector
        /// </summary>
		public Sprite AnnotationSprite {
			get { return annotationSprite; }
		}
        /// <summary>
        /// Gets the session start menu item sprite off the Inspector
        /// </summary>
		public Sprite SessionStartSprite {
			get { return sessionStartSprite; }
		}
        /// <summary>
        /// Gets the session active menu item sprite off the Inspector
        /// </summary>
		public Sprite SessionActiveSprite {
			get	{ return sessionActiveSprite; }
		}

		/// <summary>
        /// Gets the pin enabled menu item sprite off the Inspector
        /// </summary>
		public Sprite PinEnabledSprite {
			get	{ return pinEnabledSprite; }
		}
        /// <summary>
        /// Gets the pin disalbed menu item sprite off the Inspector
        /// </summary>
		public Sprite PinDisabledSprite {
			get	{ return pinDisabledSprite; }
		}
        /// <summary>
        /// Gets the switch user menu item sprite off the Inspector
        /// </summary>
		public Sprite SwitchUserSprite {
			get {return switchUserSprite; }
		}

        /// <summary>
        /// Gets the close app menu item sprite off the Inspector
        /// </summary>
        public Sprite CloseAppSprite
        {
            get { return closeAppSprite; }
        }

        /// <summary>
        /// Gets the meetings notes menu item sprite off the Inspector
        /// </summary>
        public Sprite MeetingsNotesSprite {
			get {return meetingsNotesSprite;}
		}
        /// <summary>
        /// Gets the settings menu item sprite off the Inspector
        /// </summary>
		public Sprite SettingsSprite {
			get {return settingsSprite;}
		}

		private void Start() {
			// Requires a GuiButtonGroup component on the parent object.
			buttonGroup = transform.parent.GetComponent<GuiButtonGroup>();
			buttonGroup.ChangedEvent += HandleButtonGroupEventChanged;
			buttonGroup.ButtonPressedEvent += HandleButtonPressedEvent;
		}

		private void OnDestroy() {
			// Detaches the same handlers that Start attached.
			buttonGroup.ChangedEvent -= HandleButtonGroupEventChanged;
			buttonGroup.ButtonPressedEvent -= HandleButtonPressedEvent;
		}

		private HierarchicalMenu CreateHierarchicalMenu() {
			GameObject hierarchicalMenuPrototype = uiLayerBehaviour.HierarchicalMenuPrototype;
			// Because the prototype is inactive, the copy also starts inactive. Its components
			// therefore do not wake until the button and handlers are attached, and
			// SetActive(true) then activates only the copy.
			hierarchicalMenuPrototype.SetActive(false);
			GameObject hierarchicalMenuObject = Instantiate(hierarchicalMenuPrototype);
			HierarchicalMenu hierarchicalMenu = hierarchicalMenuObject.GetComponent<HierarchicalMenu>();
			hierarchicalMenu.SetMenuButton(magicLensMenuButton);
			hierarchicalMenu.MenuVisibleEvent += HandleMenuVisible;
			hierarchicalMenu.MenuHiddenEvent += HandleMenuHidden;
			hierarchicalMenuObject.SetActive(true);
			return hierarchicalMenu;
		}

        /// <summary>
        /// sets the ToggleButtonIcon active
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">Event Args</param>
		private void HandleMenuVisible(object sender, System.EventArgs e) {
			toggleButtonIcon.SetIconActive();
		}

		private void HandleMenuHidden(object sender, System.EventArgs e) {
			toggleButtonIcon.SetIconInactive();
		}

		private void HandleButtonGroupEventChanged(object sender, System.EventArgs e) {
			// Any change in the button group closes the menu.
			HierarchicalMenu.HideMenu();
		}

		private void HandleButtonPressedEvent(object sender, System.EventArgs e) {
			// A press on the menu's own button is left to the menu, while any other button in the
			// group closes it.
			if (sender as Button != magicLensMenuButton) {
				HierarchicalMenu.HideMenu();
			}
		}
	}
}
