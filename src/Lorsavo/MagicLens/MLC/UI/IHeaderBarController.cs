using System;

namespace Lorsavo.MagicLens.MLC.UI
{
    /// <summary>
    /// API-interface.
    /// Defines an interface for the <see cref="MLHeaderBar"/> behaviour class.
    /// </summary>
    public interface IHeaderBarController
    {
        /// <summary>
        /// Defines an event handler that is invoked when a path item was clicked.
        /// </summary>
        event EventHandler<HeaderItemArgs> PathItemClickedEvent;
        
        void Show();

        void Hide();

        void ClearPathItems();

        /// <summary>
        /// The path behaves like a stack: PushPath adds an item and returns it, PopPath removes
        /// one, and ClearPathItems empties it in one call.
        /// </summary>
        HeaderItem PushPath(string label);

        void PopPath();

        void EnableBackButton();

        void DisableBackButton();

        void ShowHomeButton();

        void HideHomeButton();

        void ShowMagicLensMenuButton();

        void HideMagicLensMenuButton();

        void ShowViewMenuButton();

        void HideViewMenuButton();

        void ShowTrackerButton();

        void HideTrackerButton();

        void ShowShareButton();

        void HideShareButton();
    }
}
