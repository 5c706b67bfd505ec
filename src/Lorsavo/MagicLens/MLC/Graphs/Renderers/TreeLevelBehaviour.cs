/*
 * Groups the node objects of one tree level, records its parent node, parent level and camera
 * view, and turns a tap on any node into a single NodeSelectedEvent. AddNode reparents a node,
 * hides its icon and subscribes a tap listener. Each listener is kept at the same index as its
 * node, so ClearAllNodes can detach them pairwise.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class TreeLevelBehaviour : MonoBehaviourWithLogger
    {
        private TreeNodeBehaviour parentNode;
        private TreeLevelBehaviour parentLevel;
        /// <summary>
        /// One args object is reused for every selection and only TreeNode changes, so handlers
        /// that keep it will see later selections.
        /// </summary>
        private TreeNodeEventArgs nodeEventArgs;
        /// <summary>
        /// Parallel to TreeNodes: index i holds the listener added for TreeNodes[i].
        /// </summary>
        private List<UnityAction<PointerEventData>> nodeTapActions;

        private Vector3 cameraPosition;
        private Vector3 cameraLookAt;

        public List<TreeNodeBehaviour> TreeNodes { get; private set; }
        public TreeNodeBehaviour ParentNode => parentNode;
        public TreeLevelBehaviour ParentLevel => parentLevel;
        public Vector3 CameraPosition => cameraPosition;
        public Vector3 CameraLookAt => cameraLookAt;

        public event EventHandler<TreeNodeEventArgs> NodeSelectedEvent;

        public TreeLevelBehaviour()
        {
            nodeEventArgs = new TreeNodeEventArgs();
            nodeEventArgs.TreeLevel = this;

            nodeTapActions = new List<UnityAction<PointerEventData>>();
            TreeNodes = new List<TreeNodeBehaviour>();
        }

        public void SetParentNode(TreeNodeBehaviour parentNode, TreeLevelBehaviour parentLevel)
        {
            this.parentNode = parentNode;
            this.parentLevel = parentLevel;
        }

        public void SetCameraPosition(Vector3 cameraPosition, Vector3 cameraLookAt)
        {
            this.cameraPosition = cameraPosition;
            this.cameraLookAt = cameraLookAt;
        }

        public void AddNode(TreeNodeBehaviour treeNodeBehaviour)
        {
            // Passing true keeps the node's world position while it joins this level's hierarchy.
            treeNodeBehaviour.transform.SetParent(transform, true);

            UnityAction<PointerEventData> tapAction = e => OnNodeSelected(treeNodeBehaviour);

            // Icons start hidden; TreeLevelAnimation enables them once its fader passes 0.4.
            treeNodeBehaviour.IconTransform.gameObject.SetActive(false);
            treeNodeBehaviour.TapBehaviour.OnTapEvent.AddListener(tapAction);

            nodeTapActions.Add(tapAction);
            TreeNodes.Add(treeNodeBehaviour);
        }

        /// <summary>
        /// Detaches the listeners and empties both lists; the node GameObjects are not destroyed
        /// here.
        /// </summary>
        public void ClearAllNodes()
        {
            for (int i = 0; i < TreeNodes.Count; i++)
            {
                TreeNodes[i].TapBehaviour.OnTapEvent.RemoveListener(nodeTapActions[i]);
            }

            nodeTapActions.Clear();
            TreeNodes.Clear();
        }

        private void OnNodeSelected(TreeNodeBehaviour treeNode)
        {
            EventHandler<TreeNodeEventArgs> handler = NodeSelectedEvent;

            if (handler != null)
            {
                nodeEventArgs.TreeNode = treeNode;
                handler(this, nodeEventArgs);
            }
        }
    }
}
