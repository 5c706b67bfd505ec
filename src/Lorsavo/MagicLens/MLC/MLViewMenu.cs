/*
 * Keeps a stack of view menu controllers that share one hierarchical menu, and only the controller
 * on top, exposed as CurrentController, drives that menu. SetViewMenu has to run before
 * AcquireViewMenuController, because each new controller receives whatever hierarchical menu is
 * stored at that moment. Popping the top controller hands control to the one beneath, which
 * restores its view and menu, or hides the menu once the stack is empty.
 */
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.IoC;

namespace Lorsavo.MagicLens.MLC
{
    public class MLViewMenu
    {
        private Stack<ViewMenuController> controllerStack;
        private HierarchicalMenu hierarchicalMenu;
        private bool enableAutoShowViewMenu;
        private IMagicLensSetup magicLensSetup;

        public MLViewMenu(IMagicLensSetup magicLensSetup)
        {
            controllerStack = new Stack<ViewMenuController>();
            this.magicLensSetup = magicLensSetup;
        }

        public ViewMenuController CurrentController { get; private set; }

        /// <summary>
        /// Shared by all controllers so that one can skip rebuilding the items when the menu it
        /// asks for is already built.
        /// </summary>
        internal ViewMenu CurrentViewMenu { get; set; }

        public IViewMenuController AcquireViewMenuController()
        {
            return new ViewMenuController(this, hierarchicalMenu, magicLensSetup.MagicLensApp.EnableAutoShowViewMenu);
        }

        public void SetViewMenu(MLViewMenuBehaviour viewMenuBehaviour)
        {
            hierarchicalMenu = viewMenuBehaviour.HierarchicalMenu;
        }

        public void Push(IViewMenuController userMenuController)
        {
            // Only the concrete ViewMenuController type is accepted; any other implementation is
            // silently ignored and never becomes current.
            var viewMenuController = userMenuController as ViewMenuController;
            if (viewMenuController == null)
            {
                return;
            }

            controllerStack.Push(viewMenuController);

            CurrentController = viewMenuController;
        }

        public void Pop(IViewMenuController viewMenuController)
        {
            if (controllerStack.Count > 0)
            {
                // Only the top controller may pop itself, so a controller that is buried or
                // already gone cannot disturb the active one.
                if (controllerStack.Peek() != viewMenuController)
                {
                    // Popping a view menu that is not active now -> ignore it.
                    return;
                }

                controllerStack.Pop();

                if (controllerStack.Count > 0)
                {
                    CurrentController = controllerStack.Peek();
                    // The uncovered controller re-applies its remembered view and menu, rebuilding
                    // the items if another menu had replaced them.
                    CurrentController.RestoreState();
                }
                else
                {
                    CurrentController = null;
                    hierarchicalMenu.HideMenu();
                }
            }
        }
    }
}
