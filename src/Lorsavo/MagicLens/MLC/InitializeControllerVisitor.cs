/*
 * Works as the IVisitorAction of a MagicLensAppTraversal and assigns each visited entity the
 * controller the factory returns for it. For scenes and graph renderers, the runtime type picks
 * the factory method. Targets and action points get nothing. Whatever the factory returns is
 * stored as it is, including null for a view point type it does not know.
 */
using Lorsavo.MagicLens.MLC.Graphs.Renderers;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Gives each visited entity its controller from the <see cref="IControllerFactory"/>.
    /// </summary>
    public class InitializeControllerVisitor : IVisitorAction
    {
        private IControllerFactory controllerFactory;

        public InitializeControllerVisitor(IControllerFactory controllerFactory)
        {
            this.controllerFactory = controllerFactory;
        }

        public void ProcessScene(Scene scene)
        {
            // A scene that is neither an ARScene nor a VRScene is left without a controller.
            ARScene arScene = scene as ARScene;
            if (arScene != null)
            {
                arScene.ARController = controllerFactory.CreateARSceneController(arScene);
            }

            VRScene vrScene = scene as VRScene;
            if (vrScene != null)
            {
                vrScene.VRController = controllerFactory.CreateVRSceneController(vrScene);
            }
        }

        public void ProcessView(View view)
        {
            view.Controller = controllerFactory.CreateViewController(view);
        }

        public void ProcessTarget(Target target)
        {
            // targets have no controller
        }

        public void ProcessModel(Model model)
        {
            model.Controller = controllerFactory.CreateModelController(model);
        }

        public void ProcessActionPoint(ActionPoint actionPoint)
        {
            // action points are driven by their view's controller
        }

        public void ProcessViewPoint(IViewPoint viewPoint)
        {
            // A view point type the factory does not handle is given null, stored without a check.
            viewPoint.ViewPointController = controllerFactory.CreateViewPointController(viewPoint);
        }

        public void ProcessSlideshow(Slideshow slideshow)
        {
            slideshow.Controller = controllerFactory.CreateSlideshowController(slideshow);
        }

        public void ProcessMainMenuScene(MainMenuScene mainMenuScene)
        {
            mainMenuScene.Controller = controllerFactory.CreateMainMenuSceneController(mainMenuScene);
        }

        public void ProcessGraphRenderer(GraphRenderer graphRenderer)
        {
            // Renderers other than grid menus and trees get no controller.
            GridMenuRenderer gridMenuRenderer = graphRenderer as GridMenuRenderer;
            if (gridMenuRenderer != null)
            {
                gridMenuRenderer.Controller = controllerFactory.CreateGridMenuRendererController(gridMenuRenderer);
            }

            TreeRenderer treeRenderer = graphRenderer as TreeRenderer;
            if (treeRenderer != null)
            {
                treeRenderer.Controller = controllerFactory.CreateTreeRendererController(treeRenderer);
            }
        }
    }
}
