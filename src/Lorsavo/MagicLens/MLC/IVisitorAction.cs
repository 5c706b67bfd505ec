/*
 * Visitor callbacks, one per entity kind: scenes, views, targets, models, action points, view
 * points, slideshows, the main menu scene and graph renderers. View points arrive through the
 * IViewPoint interface.
 */
using Lorsavo.MagicLens.MLC.Graphs.Renderers;

namespace Lorsavo.MagicLens.MLC
{
    public interface IVisitorAction
    {
        void ProcessScene(Scene scene);

        void ProcessView(View view);

        void ProcessTarget(Target target);

        void ProcessModel(Model model);

        void ProcessActionPoint(ActionPoint actionPoint);

        void ProcessViewPoint(IViewPoint viewPoint);

        void ProcessSlideshow(Slideshow slideshow);
        
        void ProcessMainMenuScene(MainMenuScene mainMenuScene);
        
        void ProcessGraphRenderer(GraphRenderer graphRenderer);
    }
}
