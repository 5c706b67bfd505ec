/*
 * Calls Initialize on each entity handed to it, with no type checks, so initialization follows the
 * traversal's order. Under MagicLensAppTraversal, that order is each scene, then its targets and
 * views, each view followed by its models, action points and view points, and finally slideshows,
 * the main menu scene and graph renderers.
 */
using Lorsavo.MagicLens.MLC.Graphs.Renderers;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Initializes each visited entity (which initializes its controller with it).
    /// </summary>
    public class InitializeMagicLensAppVisitor : IVisitorAction
    {
        public void ProcessScene(Scene scene)
        {
            scene.Initialize();
        }

        public void ProcessView(View view)
        {
            view.Initialize();
        }

        public void ProcessTarget(Target target)
        {
            target.Initialize();
        }

        public void ProcessModel(Model model)
        {
            model.Initialize();
        }

        public void ProcessActionPoint(ActionPoint actionPoint)
        {
            actionPoint.Initialize();
        }

        public void ProcessViewPoint(IViewPoint viewPoint)
        {
            viewPoint.Initialize();
        }

        public void ProcessSlideshow(Slideshow slideshow)
        {
            slideshow.Initialize();
        }

        public void ProcessMainMenuScene(MainMenuScene mainMenuScene)
        {
            mainMenuScene.Initialize();
        }

        public void ProcessGraphRenderer(GraphRenderer graphRenderer)
        {
            graphRenderer.Initialize();
        }
    }
}
