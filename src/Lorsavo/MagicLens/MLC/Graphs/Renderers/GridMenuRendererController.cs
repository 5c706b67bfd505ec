/*
 * Shows the grid menu on a layer from the layer stack and ties it to the navigation history.
 * Initialize must come before Show, which pushes the hide action. Show acquires a layer only when
 * none is held. When the layer's fade-out ends, history past the hide action is dropped, the layer
 * is released, and Layer is reset so the next Show acquires a fresh one.
 */
using Lorsavo.MagicLens.Core.MLLayerStack;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class GridMenuRendererController
    {
        private LayerStackManager layerStackManager;
        private GridMenuRenderer gridMenuRenderer;
        private HistoryStack historyStack;

        public GridMenuRendererController(LayerStackManager layerStackManager, HistoryStack historyStack)
        {
            this.layerStackManager = layerStackManager;
            this.historyStack = historyStack;
        }

        public GridMenuRendererLayer Layer { get; protected set; }

        public ActionHideGridMenuRenderer HideAction { get; private set; }

        public HistoryStack HistoryStack { get { return historyStack; } }

        #region IGraphRendererController interface

        public void Initialize(GridMenuRenderer renderer)
        {
            gridMenuRenderer = renderer;
            HideAction = new ActionHideGridMenuRenderer(gridMenuRenderer);
        }

        public void Show(Graph graph)
        {
            // Pushed on every Show, even when a layer is already held.
            this.historyStack.Push(this.HideAction);

            if (this.Layer == null)
            {
                this.Layer = this.layerStackManager.AcquireLayer<GridMenuRendererLayer>();
                // Removing the handler before adding it keeps it from being attached twice.
                this.Layer.FadeOutEndEvent -= HandleLayerFadeOutEndEvent;
                this.Layer.FadeOutEndEvent += HandleLayerFadeOutEndEvent;
            }

            this.Layer.SetRenderer(this.gridMenuRenderer);
            this.Layer.SetGraph(graph);

            this.Layer.Show();
        }

        public void Hide()
        {
            if (this.Layer != null)
            {
                this.Layer.Hide();
            }
        }

        #endregion

        #region Private methods

        private void HandleLayerFadeOutEndEvent(object sender, MLLayerStack.LayerStackArgs e)
        {
            // Drops history entries after the hide action, then pops the hide action itself only
            // if it is now on top.
            this.historyStack.RemoveHistoryAfter(this.HideAction);
            if (this.historyStack.Peek() == this.HideAction)
            {
                this.historyStack.Pop();
            }

            this.Layer.FadeOutEndEvent -= HandleLayerFadeOutEndEvent;
            this.layerStackManager.Release(this.Layer);
            // Reset so that Hide does nothing and the next Show acquires a new layer.
            this.Layer = null;
        }

        #endregion
    }
}
