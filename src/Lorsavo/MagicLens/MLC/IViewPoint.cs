namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Defines an interface for the <see cref="ViewPoint"/> class.
    /// </summary>
    public interface IViewPoint : IEntity
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the owner (parent) of this viewpoint.
        /// </summary>
        View View { get; }

        /// <summary>
        /// Gets the <see cref="ViewPointController"/>.
        /// </summary>
        IViewPointController ViewPointController { get; set; }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Show and Hide take no parameters; the view point's controller is assigned through the
        /// settable ViewPointController.
        /// </summary>
        void Show();

        void Hide();
    }
}
