using System;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Defines an interface for visibility controllers.
    /// </summary>
    public interface IVisibilityController
    {
        /// <summary>
        /// Gets the owner <see cref="IEntity.Id"/>.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// A event to indicate that a fade-in animation has been started.
        /// </summary>
        event EventHandler<EventArgs> FadeInStartedEvent;

        /// <summary>
        /// A event to indicate that a fade-in animation has been ended.
        /// </summary>
        event EventHandler<EventArgs> FadeInEndedEvent;

        /// <summary>
        /// A event to indicate that a fade-out animation has been started.
        /// </summary>
        event EventHandler<EventArgs> FadeOutStartedEvent;

        /// <summary>
        /// A event to indicate that a fade-out animation has been ended.
        /// </summary>
        event EventHandler<EventArgs> FadeOutEndedEvent;

        /// <summary>
        /// Show and Hide are the animated variants that go with the fade events above.
        /// ShowImmediate and HideImmediate change visibility without the animation. Whether the
        /// fade events fire for them is left to each implementation.
        /// </summary>
        void Initialize();

        void Show();

        void ShowImmediate();

        void Hide();

        void HideImmediate();
    }
}
