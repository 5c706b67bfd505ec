/*
 * Shows a graph as a tree on a layer of the layer stack and keeps the app's header, footer, home
 * button and back history in step with the open levels. InitializeLayer must run before
 * SetTreeRenderer, which styles the behaviour set there, and SetGraph must come before Show, which
 * reads the start-level nodes. Show pushes the layer and subscribes its handlers; OnFadeOutEnd
 * removes them and returns the footer. The header controller is acquired when fade-in ends and
 * popped at OnFadeOutNoReturn. Every level above the first has one ActionHideTreeLevel, kept both
 * in levelActions and on the history stack.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.MLC.UI;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    /// <summary>
    /// Layer showing a graph as a tree: tapping a node with children opens them as a new level below it (the back
    /// button closes it again), tapping a leaf runs the node's action, the home button closes all levels but the
    /// first.
    /// </summary>
    public class TreeRendererLayer : MLLayerBase
    {
        /// <summary>
        /// These services are resolved from the IoC container on first use through the properties
        /// below, not passed in, so the layer can be built with the parameterless constructor.
        /// </summary>
        private IMagicLensSetup magicLensSetup;
        private IRepository repository;
        private HistoryStack historyStack;

        private TreeRenderer treeRenderer;
        private Graph graph;
        private TreeRendererLayerBehaviour treeLayerBehaviour;

        private IHeaderBarController headerController;
        private IFooterBarController footerController;

        /// <summary>
        /// The same ActionHideTreeLevel objects are pushed to the HistoryStack, so closing a level
        /// can remove its exact entry from there.
        /// </summary>
        private readonly Stack<ActionHideTreeLevel> levelActions = new Stack<ActionHideTreeLevel>();

        public TreeRendererLayer()
        {
        }

        public IMagicLensSetup MagicLensSetup
        {
            get
            {
                // Resolved once and cached; later reads return the same instance.
                if (magicLensSetup == null)
                {
                    magicLensSetup = IoCContainer.Instance.Resolve<IMagicLensSetup>();
                }
                return magicLensSetup;
            }
        }

        public IRepository Repository
        {
            get
            {
                if (repository == null)
                {
                    repository = IoCContainer.Instance.Resolve<IRepository>();
                }
                return repository;
            }
        }

        private HistoryStack HistoryStack
        {
            get
            {
                if (historyStack == null)
                {
                    historyStack = IoCContainer.Instance.Resolve<HistoryStack>();
                }
                return historyStack;
            }
        }

        public void SetTreeRenderer(TreeRenderer treeRenderer)
        {
            this.treeRenderer = treeRenderer;
            // treeLayerBehaviour comes from InitializeLayer, so this must be called after it.
            treeLayerBehaviour.SetStyle(treeRenderer.CameraDirection, treeRenderer.Spacing, treeRenderer.Distance,
                treeRenderer.ConnectionWidth, treeRenderer.NodeColor, treeRenderer.BackgroundColor);

            if (!string.IsNullOrEmpty(treeRenderer.BackgroundImage))
            {
                // Sprites load asynchronously: the tree is styled at once and the background or
                // node image is applied only when the load resolves.
                Repository.LoadSprite(treeRenderer.BackgroundImage, false, true)
                    .OnResolved(sprite => treeLayerBehaviour.SetBackground(sprite));
            }

            if (!string.IsNullOrEmpty(treeRenderer.NodeImage))
            {
                Repository.LoadSprite(treeRenderer.NodeImage, false, true)
                    .OnResolved(sprite => treeLayerBehaviour.SetNodeImage(sprite.texture));
            }
        }

        public void SetGraph(Graph graph)
        {
            this.graph = graph;
        }

        public void Show()
        {
            // The first layer on an empty stack appears with an IdleTransition; any later one uses
            // the behaviour's own transition.
            transition = layerStack.Count == 0 ? new IdleTransition() : treeLayerBehaviour.Transition;

            layerStack.Push(this);

            // Removing each handler before adding it keeps a repeated Show from attaching it
            // twice; removing one that is not attached does nothing.
            treeLayerBehaviour.NodeSelectedEvent -= HandleNodeSelected;
            treeLayerBehaviour.NodeSelectedEvent += HandleNodeSelected;
            treeLayerBehaviour.LevelChangedEvent -= HandleLevelChanged;
            treeLayerBehaviour.LevelChangedEvent += HandleLevelChanged;

            treeLayerBehaviour.ShowTree(graph.GetStartlevelNodes());

            treeLayerBehaviour.Transition.ProjectionTransitionUpdateEvent -= HandleProjectionTransitionUpdate;
            treeLayerBehaviour.Transition.ProjectionTransitionUpdateEvent += HandleProjectionTransitionUpdate;

            MagicLensSetup.MagicLensApp.Menu.HomeButtonEvent -= HandleHomeButtonPressed;
            MagicLensSetup.MagicLensApp.Menu.HomeButtonEvent += HandleHomeButtonPressed;

            // The footer controller is acquired once and kept until OnFadeOutEnd pops it and
            // clears the field.
            if (footerController == null)
            {
                footerController = MagicLensSetup.MagicLensApp.Footer.AcquireFooterController();
            }
            MagicLensSetup.MagicLensApp.Footer.Push(footerController);
            footerController.Hide();

            transition.UpdateTransition(0, true);
        }

        public void Hide()
        {
            layerStack.Pop(this);
        }

        public override void OnFadeInEnd()
        {
            base.OnFadeInEnd();

            // The null check makes the header get pushed only once per showing. UpdateHomeButton
            // runs here because level changes made before the header existed returned early from
            // it.
            if (headerController == null)
            {
                headerController = MagicLensSetup.MagicLensApp.Header.AcquireHeaderController();
                headerController.HideTrackerButton();
                headerController.HideViewMenuButton();
                MagicLensSetup.MagicLensApp.Header.Push(headerController);
                UpdateHomeButton();
            }
        }

        public override void OnFadeOutNoReturn()
        {
            base.OnFadeOutNoReturn();

            // The header leaves at OnFadeOutNoReturn, earlier than the handlers and footer, which
            // wait for OnFadeOutEnd.
            if (headerController != null)
            {
                MagicLensSetup.MagicLensApp.Header.Pop(headerController);
                headerController = null;
            }
        }

        public override void OnFadeOutEnd()
        {
            base.OnFadeOutEnd();

            MagicLensSetup.MagicLensApp.Menu.HomeButtonEvent -= HandleHomeButtonPressed;
            treeLayerBehaviour.Transition.ProjectionTransitionUpdateEvent -= HandleProjectionTransitionUpdate;
            treeLayerBehaviour.NodeSelectedEvent -= HandleNodeSelected;
            treeLayerBehaviour.LevelChangedEvent -= HandleLevelChanged;

            treeLayerBehaviour.ClearTree();
            // With the tree cleared, the level entries are forgotten, so the next Show counts
            // levels from zero again.
            levelActions.Clear();

            if (footerController != null)
            {
                MagicLensSetup.MagicLensApp.Footer.Pop(footerController);
                footerController = null;
            }
        }

        #region IMLLayer Implementation
        public override void InitializeLayer(MLLayerStack layerStack, MLLayerBaseBehaviour baseBehaviour)
        {
            // A behaviour of another type leaves this null. It is assigned before
            // base.InitializeLayer so that SetupTransition, which reads it, finds it set.
            treeLayerBehaviour = baseBehaviour as TreeRendererLayerBehaviour;
            base.InitializeLayer(layerStack, baseBehaviour);

            treeLayerBehaviour.Initialize();
        }
        #endregion

        protected override IMLLayerTransition SetupTransition()
        {
            return treeLayerBehaviour.Transition;
        }

        protected override void SetupUnityLayers()
        {
            // A single Unity layer is taken, for the first camera.
            unityLayers = layerStack.AcquireUnityLayers(1);
            SetupUnityLayers(Cameras[0], baseBehaviour.gameObject, unityLayers[0], true);
        }

        /// <summary>
        /// Left empty on purpose: the tree's background comes from the renderer's BackgroundImage
        /// in SetTreeRenderer instead.
        /// </summary>
        public override void SetBackground(Texture background, float alpha, Color color)
        {
        }

        private void HandleNodeSelected(object sender, TreeNodeEventArgs e)
        {
            // Taps are ignored while levels animate, so the level structure never changes
            // mid-animation.
            if (treeLayerBehaviour.IsAnimationRunning)
            {
                return;
            }

            // Tapping the node that opened the current level closes that level again, like a
            // toggle.
            if (e.TreeNode == treeLayerBehaviour.CurrentLevel.ParentNode)
            {
                treeLayerBehaviour.HideCurrentLevel();
                return;
            }

            List<Node> children = graph.GetChildNodes(e.TreeNode.GraphNode);
            if (children.Count > 0)
            {
                // Levels above the tapped node's level are closed first, so its children open
                // right below it.
                treeLayerBehaviour.HideLevelsAbove(e.TreeLevel);
                treeLayerBehaviour.ShowLevel(e.TreeNode, children);
            }
            else
            {
                e.TreeNode.GraphNode.DoAction();
            }
        }

        /// <summary>
        /// Keeps one back entry on the history stack for every level above the first.
        /// </summary>
        private void HandleLevelChanged(object sender, TreeLevelChangeEventArgs e)
        {
            // Example: LevelCount 3 gives 2, so with no entries yet two are pushed; when
            // LevelCount falls back to 1 both are popped and removed from the history.
            int openedLevels = treeLayerBehaviour.LevelCount - 1;

            while (levelActions.Count < openedLevels)
            {
                var hideLevelAction = new ActionHideTreeLevel(treeLayerBehaviour);
                levelActions.Push(hideLevelAction);
                HistoryStack.Push(hideLevelAction);
            }

            // Mathf.Max keeps the target at 0 when LevelCount is 0; otherwise it would be -1.
            while (levelActions.Count > Mathf.Max(0, openedLevels))
            {
                ActionHideTreeLevel hideLevelAction = levelActions.Pop();
                HistoryStack.Remove(hideLevelAction);
            }

            UpdateHomeButton();
        }

        private void UpdateHomeButton()
        {
            if (headerController == null)
            {
                return;
            }

            // The home button only appears while a level beyond the first is open.
            if (treeLayerBehaviour.LevelCount > 1)
            {
                headerController.ShowHomeButton();
            }
            else
            {
                headerController.HideHomeButton();
            }
        }

        private void HandleHomeButtonPressed(object sender, EventArgs e)
        {
            treeLayerBehaviour.HideAllLevels();
        }

        private void HandleProjectionTransitionUpdate(object sender, ProjectionTransitionEventArgs e)
        {
            foreach (var camera in treeLayerBehaviour.Cameras)
            {
                // Resetting first makes each update apply e.TRSMatrix once to the camera's default
                // projection instead of stacking it on the previous update's result.
                camera.ResetProjectionMatrix();
                camera.projectionMatrix = e.TRSMatrix * camera.projectionMatrix;
            }
        }
    }
}
