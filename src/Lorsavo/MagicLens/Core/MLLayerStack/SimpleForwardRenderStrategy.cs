using UnityEngine;


namespace Lorsavo.MagicLens.Core.MLLayerStack
{

    /// <summary>
    /// This render strategy is very simple and more like a class only for test purpose than for production.
    /// </summary>
    public class SimpleForwardRenderStrategy : IRenderStrategy
    {

        private const float BackgroundAlpha = 0.8f;

        public SimpleForwardRenderStrategy()
        {
        }

        public void Initialize()
        {

        }

        /// <summary>
        /// Only a layer pushed above another gets a translucent white background at alpha 0.8. The
        /// bottom layer is left as it is.
        /// </summary>
        public void PushLayer(IMLLayer fromLayer, IMLLayer toLayer)
        {
            if (fromLayer != null)
            {
                toLayer.SetBackground(null, BackgroundAlpha, new Color(1f, 1f, 1f, BackgroundAlpha));
            }
        }

        public void PopLayer(IMLLayer fromLayer, IMLLayer toLayer)
        {

        }

        public void ScreenChanged()
        {
        }
    }
}
