/*
 * Walks the app depth-first in a fixed order: each scene, then an AR scene's targets, then each
 * view followed by its models, action points and view points. After all scenes come the
 * slideshows, the main menu scene when present, and the graph renderers. Without a visitor
 * (parameterless constructor), the walk still goes through every scene and view, but its only
 * effect is raising ModelEvent for each model. For each model, ModelEvent fires before the visitor
 * processes it.
 */
using System;
using Lorsavo.MagicLens.MLC.Graphs.Renderers;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Walks a <see cref="MagicLensApp"/>: its scenes with their targets and views, each view's models, action points
    /// and view points, then the slideshows, the main menu scene and the graph renderers. Hands each entity to the
    /// <see cref="IVisitorAction"/> (when given) and raises <see cref="ModelEvent"/> for each model.
    /// </summary>
    public class MagicLensAppTraversal
    {
        /// <summary>
        /// Null when built with the parameterless constructor; every visitor call below checks it
        /// first.
        /// </summary>
        private IVisitorAction visitor;

        public MagicLensAppTraversal()
        {
        }

        public MagicLensAppTraversal(IVisitorAction visitor)
        {
            this.visitor = visitor;
        }

        public event Action<Model> ModelEvent;

        /// <summary>
        /// The collections are iterated directly, so a null Scenes, Slideshows or GraphRenderers
        /// collection throws.
        /// </summary>
        public void TraverseApp(MagicLensApp magicLensApp)
        {
            foreach (Scene scene in magicLensApp.Scenes)
            {
                TraverseScene(scene);
            }

            foreach (Slideshow slideshow in magicLensApp.Slideshows)
            {
                if (visitor != null)
                {
                    visitor.ProcessSlideshow(slideshow);
                }
            }

            // Unlike the collections, the main menu scene is null-checked; it is also skipped
            // entirely when there is no visitor.
            if (visitor != null && magicLensApp.MainMenuScene != null)
            {
                visitor.ProcessMainMenuScene(magicLensApp.MainMenuScene);
            }

            foreach (GraphRenderer graphRenderer in magicLensApp.GraphRenderers)
            {
                if (visitor != null)
                {
                    visitor.ProcessGraphRenderer(graphRenderer);
                }
            }
        }

        public void TraverseScene(Scene scene)
        {
            if (visitor != null)
            {
                visitor.ProcessScene(scene);
            }

            // Targets are visited right after their scene and before its views.
            ARScene arScene = scene as ARScene;
            if (arScene != null && visitor != null)
            {
                foreach (Target target in arScene.Targets)
                {
                    visitor.ProcessTarget(target);
                }
            }

            foreach (View view in scene.Views)
            {
                TraverseView(view);
            }
        }

        public void TraverseView(View view)
        {
            if (visitor != null)
            {
                visitor.ProcessView(view);
            }

            foreach (Model model in view.Models)
            {
                // ModelEvent fires even without a visitor, and before the visitor acts, so a
                // subscriber sees the model before the visitor has handled it.
                OnModel(model);
                if (visitor != null)
                {
                    visitor.ProcessModel(model);
                }
            }

            // Action points and view points are handled by the visitor alone, so without one the
            // walk of this view ends here.
            if (visitor == null)
            {
                return;
            }

            foreach (ActionPoint actionPoint in view.ActionPoints)
            {
                visitor.ProcessActionPoint(actionPoint);
            }

            foreach (IViewPoint viewPoint in view.ViewPoints)
            {
                visitor.ProcessViewPoint(viewPoint);
            }
        }

        private void OnModel(Model model)
        {
            Action<Model> handler = ModelEvent;
            if (handler != null)
            {
                handler(model);
            }
        }
    }
}
