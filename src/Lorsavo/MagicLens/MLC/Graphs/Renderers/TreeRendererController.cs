/*
 * Connects a TreeRenderer to the layer stack and the history stack. Show records a hide action in
 * history, acquires a TreeRendererLayer on first use and shows the graph on it. When the layer's
 * fade-out ends, the history is trimmed back to the hide action and the layer is released, so the
 * next Show acquires a new one.
 */
using Lorsavo.MagicLens.Core.MLLayerStack;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class TreeRendererController
    {
        private LayerStackManager layerStackManager;
        private TreeRenderer treeRenderer;
        private HistoryStack historyStack;

        public TreeRendererLayer Layer { get; protected set; }
        public ActionHideTreeRenderer HideAction {get; private set; }

        public TreeRendererController(LayerStackManager layerStackManager, HistoryStack historyStack)
        {
            this.layerStackManager = layerStackManager;
            this.historyStack = historyStack;
        }

        public void Initialize(TreeRenderer treeRenderer)
        {
            this.treeRenderer = treeRenderer;
            HideAction = new ActionHideTreeRenderer(treeRenderer);
        }

        public void Show(Graph graph)
        {
            historyStack.Push(HideAction);

            if (Layer == null)
            {
                Layer = layerStackManager.AcquireLayer<TreeRendererLayer>();
                // Removing before adding keeps a single subscription on the layer.
                Layer.FadeOutEndEvent -= HandleLayerFadeOutEndEvent;
                Layer.FadeOutEndEvent += HandleLayerFadeOutEndEvent;
            }
            Layer.SetTreeRenderer(treeRenderer);
            Layer.SetGraph(graph);

            Layer.Show();
        }

        public void Hide()
        {
            if (Layer != null)
            {
                Layer.Hide();
            }
        }

        private void HandleLayerFadeOutEndEvent(object sender, MLLayerStack.LayerStackArgs e)
        {
			// Drops the entries recorded after this renderer was shown, then pops the hide action
			// itself if it is on top.
			historyStack.RemoveHistoryAfter(HideAction);

            if (historyStack.Peek() == HideAction)
            {
                historyStack.Pop();
            }

            Layer.FadeOutEndEvent -= HandleLayerFadeOutEndEvent;
            layerStackManager.Release(Layer);
            // Clearing the reference makes Hide do nothing and lets Show acquire a fresh layer.
            Layer = null;
        }
    }
}
