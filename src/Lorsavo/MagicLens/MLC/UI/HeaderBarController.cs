/*
 * Drives a header bar view that several controllers can share: only the controller the view
 * currently names as its Controller changes the UI, while each Show or Hide call still records the
 * wanted state in flags. RestoreState replays those flags and the saved header and breadcrumb
 * lists, so a controller that becomes current again can reapply its own look. Path items pushed
 * through this controller are kept in order, so PopPath only removes its own items and clicks on
 * items from other controllers are ignored.
 */
using System;
using System.Collections.Generic;

namespace Lorsavo.MagicLens.MLC.UI
{
    /// <summary>
    /// Header bar controller.
    /// </summary>
    class HeaderBarController : IHeaderBarController
    {
        HeaderMenuBehaviour headerBehaviour;

		/// <summary>
		/// Raised only for clicks on path items that were pushed through this controller.
		/// </summary>
		public event EventHandler<HeaderItemArgs> PathItemClickedEvent;

		/// <summary>
		/// Wanted visibility, kept even while another controller is current; RestoreState uses it
		/// to choose between Show and Hide.
		/// </summary>
		private bool visible;

        /// <summary>
        /// Path and breadcrumb lists taken from the view at construction, replaced by empty lists
        /// in ClearPathItems and handed back to the view by RestoreState.
        /// </summary>
        private List<HeaderItem> headerItems;
        private List<BreadcrumbItem> breadcrumbItems;

		/// <summary>
		/// Items this controller pushed, oldest first; PopPath treats the list as a stack.
		/// </summary>
		private List<HeaderItem> headerItemsForController;

		/// <summary>
		/// With these defaults, RestoreState on a fresh controller shows the tracker, share, menu
		/// and view menu buttons and hides the home button, since homeButtonVisible starts false.
		/// </summary>
		private bool trackerButtonVisible = true;
		private bool shareButtonVisible = true;
		private bool magicLensMenuButtonVisible = true;
		private bool viewMenuButtonVisible = true;
		private bool homeButtonVisible;

        private LayerStackManager layerStackManager;

		public HeaderBarController(HeaderMenuBehaviour headerBehaviour, LayerStackManager layerStackManager)
        {
            this.headerBehaviour = headerBehaviour;
            this.layerStackManager = layerStackManager;
            this.visible = true;

            // save current headerItems from layerStackBehaviour
            headerItems = headerBehaviour.HeaderItems;
            breadcrumbItems = headerBehaviour.BreadcrumbItems;

            headerItemsForController = new List<HeaderItem>();
        }
        
        /// <summary>
        /// Show the header bar.
        /// </summary>
        public void Show()
        {
            // The flag is set before the check, so a call made while not current still takes
            // effect at the next RestoreState.
            visible = true;
            if (!IsControllerValid)
            {
                return;
            }

            headerBehaviour.Show();
        }

        /// <summary>
        /// Hide the header bar.
        /// </summary>
        public void Hide()
        {
            visible = false;
            if (!IsControllerValid)
            {
                return;
            }

            headerBehaviour.Hide();
        }

        /// <summary>
        /// Clear the path items.
        /// </summary>
        public void ClearPathItems()
        {
            // Unlike Show and Hide, nothing is recorded when not current, and
            // headerItemsForController is left as it is.
            if (!IsControllerValid)
            {
                return;
            }

            // delete list
            headerItems = new List<HeaderItem>();
            breadcrumbItems = new List<BreadcrumbItem>();

            // reset behaviours
            headerBehaviour.ResetPath(headerItems, breadcrumbItems);
        }

        /// <summary>
        /// Add a path item to the header bar.
        /// </summary>
        /// <param name="label">The label.</param>
        public HeaderItem PushPath(string label)
        {
            if (!IsControllerValid)
            {
                return null;
            }

			// The view calls HandleHeaderItemClicked for clicks on this item; when not current,
			// null is returned and nothing is tracked.
			HeaderItem headerItem = headerBehaviour.PushPath(label, HandleHeaderItemClicked);
			headerItemsForController.Add(headerItem);

			return headerItem;
        }

        /// <summary>
        /// Remove the top path item from the header bar.
        /// </summary>
        public void PopPath()
        {
            if (!IsControllerValid)
            {
                return;
            }

            // With no pushed items lastIndex is -1 and the call returns; after two pushes
            // lastIndex is 1, which selects the second item.
            int lastIndex = headerItemsForController.Count - 1;
            if (lastIndex < 0)
            {
                return;
            }

			HeaderItem headerItem = headerItemsForController[lastIndex];

			headerBehaviour.PopPath(headerItem);
            
            // The item leaves the tracking list only after the view has popped it.
            headerItemsForController.RemoveAt( lastIndex );
        }

        /// <summary>
        /// Resets the state to the last state this controller set.
        /// Header bar might have been changed from another controller using this header bar.
        /// </summary>
        public void RestoreState()
        {
            // Show and Hide each check validity themselves, so on a controller that is not current
            // this step only reasserts the visible flag.
            if (visible)
            {
                Show();
            }
            else
            {
                Hide();
            }

            // ResetPath runs with no validity check, so the saved lists reach the view even when
            // this controller is not current.
            headerBehaviour.ResetPath(headerItems, breadcrumbItems);

            // restore magic lens and view menu button visibility
            if (magicLensMenuButtonVisible)
            {
                ShowMagicLensMenuButton();
            }
            else
            {
                HideMagicLensMenuButton();
            }

            if (viewMenuButtonVisible)
            {
                ShowViewMenuButton();
            }
            else
            {
                HideViewMenuButton();
            }

            if (trackerButtonVisible)
            {
                this.ShowTrackerButton();
            }
            else
            {
                this.HideTrackerButton();
            }

            if (shareButtonVisible)
            {
                this.ShowShareButton();
            }
            else
            {
                this.HideShareButton();
            }

            // restore home button
            if (homeButtonVisible)
            {
                ShowHomeButton();
            }
            else
            {
                HideHomeButton();
            }
        }

		/// <summary>
		/// Enable the back button
		/// </summary>
		public void EnableBackButton ()
		{
			// The back button's enabled state is not recorded and not replayed by RestoreState,
			// and no validity check is made here.
			headerBehaviour.BackButton.enabled = true;
		}

		/// <summary>
		/// Disable the back button
		/// </summary>
		public void DisableBackButton ()
		{
			headerBehaviour.BackButton.enabled = false;
		}

        /// <summary>
        /// Shows the home button.
        /// </summary>
        public void ShowHomeButton()
        {
            // enabled is set before the check and regardless of its outcome; HideHomeButton leaves
            // enabled untouched and only hides the button through the group.
            headerBehaviour.HomeButton.enabled = true;
            homeButtonVisible = true;
            if(!IsControllerValid)
            {
                return;
            }
            headerBehaviour.GuiButtonGroup.ShowButton(headerBehaviour.HomeButton);
        }

        /// <summary>
        /// Hides the home button.
        /// </summary>
        public void HideHomeButton()
        {
            homeButtonVisible = false;
            if(!IsControllerValid)
            {
                return;
            }
            headerBehaviour.GuiButtonGroup.HideButton(headerBehaviour.HomeButton);
        }

        /// <summary>
        /// Shows the magic lens menu button.
        /// </summary>
        public void ShowMagicLensMenuButton()
        {
            // Each show or hide method records its flag first, then changes the button group only
            // when this controller is current.
            magicLensMenuButtonVisible = true;
            if(!IsControllerValid)
            {
                return;
            }
            headerBehaviour.GuiButtonGroup.ShowButton(headerBehaviour.MagicLensMenuButton);
        }

		/// <summary>
		/// Hides the magic lens menu button.
		/// </summary>
		public void HideMagicLensMenuButton ()
		{
            magicLensMenuButtonVisible = false;
            if(!IsControllerValid)
            {
                return;
            }
            headerBehaviour.GuiButtonGroup.HideButton(headerBehaviour.MagicLensMenuButton);
        }

        /// <summary>
        /// Shows the view menu button.
        /// </summary>
        public void ShowViewMenuButton()
        {
            viewMenuButtonVisible = true;
            if(!IsControllerValid)
            {
                return;
            }
            headerBehaviour.GuiButtonGroup.ShowButton(headerBehaviour.ViewMenuButton);
        }

        /// <summary>
        /// Hides the view menu button.
        /// </summary>
        public void HideViewMenuButton()
        {
            viewMenuButtonVisible = false;
            if(!IsControllerValid)
            {
                return;
            }
            headerBehaviour.GuiButtonGroup.HideButton(headerBehaviour.ViewMenuButton);
        }

        /// <summary>
        /// Shows the tracker button.
        /// </summary>
        public void ShowTrackerButton()
        {
            this.trackerButtonVisible = true;
            if(!IsControllerValid)
            {
                return;
            }
            headerBehaviour.GuiButtonGroup.ShowButton(headerBehaviour.TrackerButton);
        }

        /// <summary>
        /// Hides the tracker button.
        /// </summary>
        public void HideTrackerButton()
        {
            this.trackerButtonVisible = false;
            if(!IsControllerValid)
            {
                return;
            }
            headerBehaviour.GuiButtonGroup.HideButton(headerBehaviour.TrackerButton);
        }

        /// <summary>
        /// Shows the share button.
        /// </summary>
        public void ShowShareButton()
        {
            this.shareButtonVisible = true;
            if(!IsControllerValid)
            {
                return;
            }
            headerBehaviour.GuiButtonGroup.ShowButton(headerBehaviour.ShareButton);
        }

        /// <summary>
        /// Hides the share button.
        /// </summary>
        public void HideShareButton()
        {
            this.shareButtonVisible = false;
            if(!IsControllerValid)
            {
                return;
            }
            headerBehaviour.GuiButtonGroup.HideButton(headerBehaviour.ShareButton);
        }

        /// <summary>
        /// Reference comparison: true only when the view's current Controller is this very
        /// instance.
        /// </summary>
        private bool IsControllerValid
        {
            get
            {
                return this == headerBehaviour.Controller;
            }
        }

		private bool IsHeaderItemFromController(HeaderItem headerItem)
		{
			return headerItemsForController.Contains(headerItem);
		}

		private void HandleHeaderItemClicked(HeaderItem headerItem)
		{
			// Drops clicks on items pushed by other controllers that share the same view.
			if (! IsHeaderItemFromController(headerItem))
			{
				return;
			}

			OnPathItemUpClicked(headerItem);
		}

		private void OnPathItemUpClicked (HeaderItem headerItem)
		{
			// Copying the delegate keeps a subscriber that removes itself between the check and
			// the call from causing a null call; with no subscribers nothing happens.
			EventHandler<HeaderItemArgs> handler = PathItemClickedEvent;
			if (handler == null) return;

			HeaderItemArgs eventArgs = new HeaderItemArgs(headerItem);
			handler(this, eventArgs);
		}
    }
}
