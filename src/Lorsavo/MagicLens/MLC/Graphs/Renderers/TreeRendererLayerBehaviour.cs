/*
 * Keeps a stack of tree levels below a root node: opening a node pushes a level, and closing pops
 * one, with the top of the stack as the current level the camera follows. Popped levels move to a
 * hidden list and are destroyed once their hide animation reports completion, so they stay visible
 * while animating out; HideLevelsAbove and ClearTree destroy levels at once instead. Initialize
 * must run first, because it injects the unity provider and creates both animations the show and
 * hide calls use. Showing and hiding raise LevelChangedEvent with the previous and next level,
 * HideAllLevels once for everything it closes and ClearTree not at all. Selections in any level
 * are forwarded through NodeSelectedEvent.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    /// <summary>
    /// The tree renderer's layer content: a root node with the levels of the tree below it, one level per opened
    /// node, laid out by a <see cref="TreePlaneLayout"/>, animated in and out by <see cref="TreeLevelAnimation"/>
    /// and viewed through the <see cref="TreeCameraController"/>.
    /// </summary>
    public class TreeRendererLayerBehaviour : MLLayerBaseBehaviour
    {
        [SerializeField]
        private TreeCameraController cameraController;

        [SerializeField]
        private TreeNodeBehaviour nodeTemplate;

        [SerializeField]
        private Transform treeContent;

        [SerializeField]
        private Image backgroundImage;

        [SerializeField]
        private ProjectionTransition transition;

        [Inject]
        protected IUnityProvider unityProvider;

        /// <summary>
        /// Supplies each level's offset from its parent node (Direction times Distance) and its
        /// node positions from Spacing.
        /// </summary>
        private readonly TreePlaneLayout layout = new TreePlaneLayout();
        /// <summary>
        /// Open levels, first level at the bottom. The hide methods always keep that first level;
        /// only ClearTree pops it.
        /// </summary>
        private readonly Stack<TreeLevelBehaviour> levels = new Stack<TreeLevelBehaviour>();
        /// <summary>
        /// Levels already popped but still animating out. The list is emptied, and their objects
        /// destroyed, when a hide animation completes or the tree is cleared.
        /// </summary>
        private readonly List<TreeLevelBehaviour> hiddenLevels = new List<TreeLevelBehaviour>();

        private TreeLevelAnimation levelAnimation;
        private TreeLevelHideAllAnimation hideAllAnimation;
        /// <summary>
        /// Created by the first ShowTree and kept across trees; ClearTree removes levels but not
        /// this node.
        /// </summary>
        private TreeNodeBehaviour rootNode;

        /// <summary>
        /// Offset from a level's center to where its camera sits, taken from SetStyle's
        /// cameraDirection.
        /// </summary>
        private Vector3 cameraOffset;
        private Color nodeColor = Color.white;
        /// <summary>
        /// Null until SetNodeImage runs; while null, CreateNode leaves the template's texture on
        /// new nodes.
        /// </summary>
        private Texture nodeImage;
        private float connectionWidth;

        public event EventHandler<TreeNodeEventArgs> NodeSelectedEvent;

        public event EventHandler<TreeLevelChangeEventArgs> LevelChangedEvent;

        public ProjectionTransition Transition
        {
            get { return transition; }
        }

        public TreeLevelBehaviour CurrentLevel
        {
            get { return levels.Count > 0 ? levels.Peek() : null; }
        }

        public int LevelCount
        {
            get { return levels.Count; }
        }

        /// <summary>
        /// Throws if Initialize has not run, since both animations are created there.
        /// </summary>
        public bool IsAnimationRunning
        {
            get { return levelAnimation.IsAnimationRunning || hideAllAnimation.IsAnimationRunning; }
        }

        public void Initialize()
        {
            // Injects unityProvider, which the animation constructors below need, so this call has
            // to come first.
            IoCContainer.Instance.BuildUp(this);

            levelAnimation = new TreeLevelAnimation(unityProvider, cameraController);
            // Both completion handlers destroy the hidden levels and move the camera to the
            // current level, which is why popped levels stay until their animation ends.
            levelAnimation.AnimationCompletedEvent += HandleLevelAnimationCompleted;

            hideAllAnimation = new TreeLevelHideAllAnimation(unityProvider, cameraController);
            hideAllAnimation.AnimationCompletedEvent += HandleHideAllAnimationCompleted;
        }

        /// <summary>
        /// Sets the layout and the look of the tree: levels lie <paramref name="distance"/> below their parent
        /// node with their nodes <paramref name="spacing"/> apart, and the camera looks at a level from
        /// <paramref name="cameraDirection"/> away.
        /// </summary>
        public void SetStyle(Vector3 cameraDirection, Vector3 spacing, float distance, float connectionWidth, Color nodeColor, Color backgroundColor)
        {
            layout.Distance = distance;
            layout.Spacing = spacing;
            cameraOffset = cameraDirection;
            this.connectionWidth = connectionWidth;
            this.nodeColor = nodeColor;

            foreach (Camera treeCamera in Cameras)
            {
                treeCamera.backgroundColor = backgroundColor;
            }
        }

        public void SetBackground(Sprite image)
        {
            backgroundImage.sprite = image;
        }

        public void SetNodeImage(Texture image)
        {
            // Stored so that nodes created later get the image in CreateNode.
            nodeImage = image;
            // the nodes shown before the image had loaded get it too
            foreach (TreeNodeBehaviour node in treeContent.GetComponentsInChildren<TreeNodeBehaviour>())
            {
                node.ImageMaterial.mainTexture = image;
            }
        }

        /// <summary>
        /// Builds a new tree: the root node and, animated in below it, the given start level nodes.
        /// </summary>
        public void ShowTree(List<Node> startLevelNodes)
        {
            // Clearing first leaves the stack empty, so the start level becomes its only entry and
            // has no parent level.
            ClearTree();

            if (rootNode == null)
            {
                rootNode = CreateNode(treeContent);
                // The root has no label and no connection line; it serves as the anchor the first
                // level hangs from.
                rootNode.TextMesh.text = string.Empty;
                rootNode.EnableLine(false);
            }

            Vector3 rootPosition = rootNode.IconTransform.localPosition;
            // The camera starts by looking at the root from cameraOffset away; for example, a root
            // at (0,0,0) with an offset of (0,2,-5) puts the camera at (0,2,-5).
            cameraController.SetCameraPosition(rootPosition + cameraOffset, rootPosition);

            ShowLevel(rootNode, startLevelNodes);
        }

        /// <summary>
        /// Opens a new level with the given nodes below the given node of the current level.
        /// </summary>
        public void ShowLevel(TreeNodeBehaviour parentNode, List<Node> nodes)
        {
            // Read before the push, so it is both the new level's parent level and the event's
            // previous level.
            TreeLevelBehaviour previousLevel = CurrentLevel;
            TreeLevelBehaviour level = CreateLevel(parentNode, previousLevel, nodes);
            levels.Push(level);

            levelAnimation.SetTreeLevel(level, false);
            levelAnimation.Show();

            OnLevelChanged(previousLevel, level);
        }

        /// <summary>
        /// Closes the top level (never the first one) with its animation.
        /// </summary>
        public void HideCurrentLevel()
        {
            // With fewer than two levels, only the first level is open, and it stays. While an
            // animation runs, the call is dropped rather than queued.
            if (levels.Count < 2 || IsAnimationRunning)
            {
                return;
            }

            TreeLevelBehaviour level = levels.Pop();
            // Parked in the hidden list so the level stays on screen until its hide animation
            // completes and the handler destroys it.
            hiddenLevels.Add(level);

            levelAnimation.SetTreeLevel(level, true);
            levelAnimation.Hide();

            // The popped level is reported as previous and the new top as next.
            OnLevelChanged(level, CurrentLevel);
        }

        /// <summary>
        /// Closes every level above the first one, moving the camera back to the first level.
        /// </summary>
        public void HideAllLevels()
        {
            if (levels.Count < 2 || IsAnimationRunning)
            {
                return;
            }

            TreeLevelBehaviour topLevel = CurrentLevel;
            // SetTreeLevels is called while the stack still holds every level, before the loop
            // below pops all but the first.
            hideAllAnimation.SetTreeLevels(levels);
            while (levels.Count > 1)
            {
                hiddenLevels.Add(levels.Pop());
            }

            hideAllAnimation.HideAllLevels();

            // A single event covers the whole jump, from the old top straight to the first level.
            OnLevelChanged(topLevel, CurrentLevel);
        }

        /// <summary>
        /// Closes the levels above the given one at once.
        /// </summary>
        public void HideLevelsAbove(TreeLevelBehaviour level)
        {
            // If level is not in the stack, the loop stops at the first level after destroying
            // everything above it.
            while (levels.Count > 1 && CurrentLevel != level)
            {
                TreeLevelBehaviour hiddenLevel = levels.Pop();
                // Levels are destroyed at once with no animation, and each pop raises its own
                // event; three levels above the target give three LevelChangedEvents.
                DestroyLevel(hiddenLevel);
                OnLevelChanged(hiddenLevel, CurrentLevel);
            }

            // The camera is moved here directly because no animation completion will do it.
            cameraController.SetTreeLevel(CurrentLevel);
        }

        /// <summary>
        /// Removes all levels.
        /// </summary>
        public void ClearTree()
        {
            // Pops down to empty, including the first level, without raising LevelChangedEvent;
            // the root node is kept.
            while (levels.Count > 0)
            {
                DestroyLevel(levels.Pop());
            }

            DestroyHiddenLevels();
        }

        private TreeLevelBehaviour CreateLevel(TreeNodeBehaviour parentNode, TreeLevelBehaviour parentLevel, List<Node> nodes)
        {
            // Named by depth before the push: the first level under the root is TreeLevel0.
            var level = new GameObject("TreeLevel" + levels.Count).AddComponent<TreeLevelBehaviour>();
            level.transform.SetParent(treeContent, false);
            level.SetParentNode(parentNode, parentLevel);

            Vector3 parentPosition = parentNode.IconTransform.localPosition;
            // The level center lies Distance along the layout direction from the parent node. For
            // example, a parent at (0,0,0) with direction (0,-1,0) and distance 3 gives (0,-3,0),
            // and the level's camera sits at that point plus cameraOffset.
            Vector3 levelCenter = parentPosition + layout.Direction * layout.Distance;
            level.SetCameraPosition(levelCenter + cameraOffset, levelCenter);

            // One position per node, indexed the same as nodes.
            List<Vector3> positions = layout.ComputeNodePositions(parentPosition, nodes.Count);
            for (int i = 0; i < nodes.Count; i++)
            {
                TreeNodeBehaviour node = CreateNode(level.transform);
                level.AddNode(node);
                node.SetNode(nodes[i], parentPosition, positions[i]);
                node.SetLineWidth(connectionWidth);
            }

            // Gives the new objects this behaviour's Unity layer, so they render on the same layer
            // as the rest of the tree.
            level.gameObject.SetLayerRecursively(gameObject.layer);
            // Removed again in DestroyLevel.
            level.NodeSelectedEvent += HandleNodeSelected;

            return level;
        }

        private TreeNodeBehaviour CreateNode(Transform parent)
        {
            // The clone is activated explicitly, so the template itself can stay inactive.
            TreeNodeBehaviour node = Instantiate(nodeTemplate, parent);
            node.gameObject.SetActive(true);

            node.ImageMaterial.color = nodeColor;
            if (nodeImage != null)
            {
                node.ImageMaterial.mainTexture = nodeImage;
            }

            return node;
        }

        private void DestroyLevel(TreeLevelBehaviour level)
        {
            // Unsubscribing first stops a destroyed level from forwarding selections.
            level.NodeSelectedEvent -= HandleNodeSelected;
            level.ClearAllNodes();
            Destroy(level.gameObject);
        }

        private void DestroyHiddenLevels()
        {
            foreach (TreeLevelBehaviour level in hiddenLevels)
            {
                DestroyLevel(level);
            }

            hiddenLevels.Clear();
        }

        private void HandleLevelAnimationCompleted(object sender, TreeLevelAnimation.TreeLevelAnimationEventArgs e)
        {
            // Only a hide leaves levels to destroy; after a show, the hidden list is left as it
            // is.
            if (!e.Showing)
            {
                DestroyHiddenLevels();
            }

            // CurrentLevel can be null here only if the tree was cleared while the animation ran.
            if (CurrentLevel != null)
            {
                cameraController.SetTreeLevel(CurrentLevel);
            }
        }

        private void HandleHideAllAnimationCompleted(object sender, EventArgs e)
        {
            DestroyHiddenLevels();

            if (CurrentLevel != null)
            {
                cameraController.SetTreeLevel(CurrentLevel);
            }
        }

        private void HandleNodeSelected(object sender, TreeNodeEventArgs e)
        {
            // Re-raised with this behaviour as the sender; the level's event args pass through
            // unchanged.
            EventHandler<TreeNodeEventArgs> handler = NodeSelectedEvent;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnLevelChanged(TreeLevelBehaviour previousLevel, TreeLevelBehaviour nextLevel)
        {
            EventHandler<TreeLevelChangeEventArgs> handler = LevelChangedEvent;
            if (handler != null)
            {
                var args = new TreeLevelChangeEventArgs();
                args.PreviousTreeLevel = previousLevel;
                args.NextTreeLevel = nextLevel;
                handler(this, args);
            }
        }
    }
}
