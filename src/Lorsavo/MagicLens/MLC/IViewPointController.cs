namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Defines an interface for the ViewPointController class.
    /// </summary>
    public interface IViewPointController
    {
        /// <summary>
        /// Gets the camera controller.
        /// </summary>
        CameraController CameraController { get; }
        
        /// <summary>
        /// Takes the view point again, separately from the factory call that created this
        /// controller.
        /// </summary>
        void Initialize(IViewPoint viewPoint);

        void Show();

        void Hide();
    }
}
