/*
 * Connects a header view menu button to a hierarchical menu that is cloned from a prototype on
 * first use. While the menu is visible the button's icon shows as active. The menu closes whenever
 * the parent button group changes or a button other than the view menu button is pressed.
 */
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.MLC.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
    public class MLViewMenuBehaviour : MonoBehaviourWithLogger
    {
        [SerializeField]
        private Button viewMenuButton;

        [SerializeField]
        private GuiButtonGroup buttonGroup;

        [SerializeField]
        private ToggleButtonIcon toggleButtonIcon;

        [SerializeField]
        private UILayerBehaviour uiLayerBehaviour;

        private HierarchicalMenu hierarchicalMenu;

        /// <summary>
        /// Created on first access, so the UI layer behaviour and the view menu button must be
        /// assigned before anything reads this property.
        /// </summary>
        public HierarchicalMenu HierarchicalMenu
        {
            get
            {
                if (hierarchicalMenu == null)
                {
                    hierarchicalMenu = CreateHierarchicalMenu();
                }

                return hierarchicalMenu;
            }
        }

        public Button ViewMenuButton
        {
            get
            {
                return viewMenuButton;
            }
        }

        private void Start()
        {
            // This replaces the serialized value with the GuiButtonGroup on the parent transform,
            // so the component has to sit under such a parent.
            buttonGroup = transform.parent.GetComponent<GuiButtonGroup>();
            buttonGroup.ChangedEvent += HandleButtonGroupEventChanged;
            buttonGroup.ButtonPressedEvent += HandleButtonPressedEvent;
        }

        private HierarchicalMenu CreateHierarchicalMenu()
        {
            GameObject prototype = uiLayerBehaviour.HierarchicalMenuPrototype;
            // Deactivating the prototype makes the clone start inactive, so its parent, menu
            // button and event handlers are all set before it becomes active at the end. The
            // prototype itself stays inactive afterwards.
            prototype.SetActive(false);
            GameObject menu = GameObject.Instantiate(prototype);
            // Passing false keeps the prototype's local layout relative to the button instead of
            // preserving its world position.
            menu.transform.SetParent(viewMenuButton.transform, false);
            var hierarchicalMenu = menu.GetComponent<HierarchicalMenu>();
            hierarchicalMenu.SetMenuButton(viewMenuButton);
            hierarchicalMenu.MenuVisibleEvent += HandleMenuVisible;
            hierarchicalMenu.MenuHiddenEvent += HandleMenuHidden;
            menu.SetActive(true);

            return hierarchicalMenu;
        }

        private void HandleMenuVisible(object sender, System.EventArgs e)
        {
            toggleButtonIcon.SetIconActive();
        }

        private void HandleMenuHidden(object sender, System.EventArgs e)
        {
            toggleButtonIcon.SetIconInactive();
        }

        private void HandleButtonGroupEventChanged(object sender, System.EventArgs e)
        {
            // Accessing the property here can create the menu just to hide it, if it did not exist
            // yet.
            HierarchicalMenu.HideMenu();
        }

        private void HandleButtonPressedEvent(object sender, System.EventArgs e)
        {
            // A press on the view menu button itself is left to the menu; any other button in the
            // group closes it.
            if (sender as Button != viewMenuButton)
            {
                HierarchicalMenu.HideMenu();
            }
        }
    }
}
