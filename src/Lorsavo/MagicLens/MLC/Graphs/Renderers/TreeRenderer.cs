/*
 * Holds the display settings for a tree-style graph view and forwards initialization, showing and
 * hiding to its TreeRendererController. Controller must be assigned before Initialize, Show or
 * Hide.
 */
using Lorsavo.MagicLens.Core.Logger;
using UnityEngine;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class TreeRenderer : GraphRenderer
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        public bool EnableDepthOfField { get; set; }

        public string BackgroundImage { get; set; }
        public Color BackgroundColor { get; set; }

        public string NodeImage { get; set; }
        public Color NodeColor { get; set; }
        public Color LabelColor { get; set; }

        public Color ConnectionColorStart { get; set; }
        public Color ConnectionColorEnd { get; set; }

        public float ConnectionWidth { get; set; }

        public Vector3 CameraDirection { get; set; }
        public Vector3 Spacing { get; set; }
        public float Distance { get; set; }

        public TreeRendererController Controller { get; set; }

        public TreeRenderer(string id) : base(id)
        {

        }

        public override void Initialize()
        {
            // Passes this renderer to the controller, which builds its hide action from it; the
            // controller's Show depends on this having run.
            Controller.Initialize(this);
        }

        public override void Show(Graph graph)
        {
            Log.Info("Show TreeRenderer");
            Controller.Show(graph);
        }

        public override void Hide()
        {
            Controller.Hide();
        }
    }
}
