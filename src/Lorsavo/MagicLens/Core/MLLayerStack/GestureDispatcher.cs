namespace Lorsavo.MagicLens.Core.MLLayerStack
{
    /// <summary>
    /// Gesture kinds of the layer gesture dispatchers. SlideshowLayer passes a kind as the receiver index of
    /// ZoomGestureDispatcher.AddGestureReceiver(int, receiver): SingleTap (0) puts its receiver first.
    /// </summary>
    public static class GestureDispatcher
    {
        public enum GestureType
        {
            SingleTap
        }
    }
}
