/*
 * Graph renderer for the grid menu that forwards Initialize, Show and Hide to its Controller,
 * which must be assigned before Initialize is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class GridMenuRenderer : GraphRenderer
    {
        public GridMenuRenderer(string id) : base(id)
        {
        }

        #region Public accessors

        public string BackgroundImage { get; set; }

        public GridMenuRendererController Controller { get; set; }

        #endregion

        #region IGraphRenderer interface

        private static readonly Lorsavo.MagicLens.Core.Logger.ILogger Log = Lorsavo.MagicLens.Core.Logger.LoggerFactory.GetLoggerForClass();

        /// <summary>
        /// Hands this renderer to the controller, which builds its hide action from it.
        /// </summary>
        public override void Initialize()
        {
            this.Controller.Initialize(this);
        }

        public override void Show(Graph graph)
        {
            Log.Info("Show GridMenuRenderer");
            this.Controller.Show(graph);
        }

        public override void Hide()
        {
            this.Controller.Hide();
        }

        #endregion
    }
}
