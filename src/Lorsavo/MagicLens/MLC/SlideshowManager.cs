using Lorsavo.MagicLens.Core.Logger;
using System;
using System.Collections.Generic;

namespace Lorsavo.MagicLens.MLC
{
	/// <summary>
	/// Tracks which loadable items were loaded for each page number, and which layers are refreshed
	/// when an item finishes loading.
	/// </summary>
	public class SlideshowManager
	{
		private IMagicLensSetup appSetup;
		
		/// <summary>
		/// Key is the page number alone, so pages with the same number in different slideshows
		/// share one list.
		/// </summary>
		private readonly Dictionary<int, List<SlideshowPageItemLoadable>> pageItems = new Dictionary<int, List<SlideshowPageItemLoadable>>();
		/// <summary>
		/// Layers of currently open slideshows; each appears once.
		/// </summary>
		private readonly List<SlideshowLayer> listLayers = new List<SlideshowLayer>();

		public event EventHandler<SlideshowController.PageVisibleArgs> PageShownEvent;
		public event Action<object, Slideshow> SlideshowOpenedEvent;
		public event Action<object, Slideshow> SlideshowClosedEvent;

		public event Action<object, SlideshowPageItem> ItemLoadedEvent; 

		public SlideshowFactory SlideshowFactory { get; set; }

		public SlideshowManager(IMagicLensSetup appSetup)
		{
			this.appSetup = appSetup;
		}

		/// <summary>
		/// Register listeners to events that are called by the SlideshowController.
		/// </summary>
		internal void RegisterSlideshowController(SlideshowController slideshowController)
		{
			// Removing before adding keeps one subscription if the controller is registered twice.
			slideshowController.PageShownEvent -= HandlePageShownEvent;
			slideshowController.PageShownEvent += HandlePageShownEvent;

			//Open/close events
			slideshowController.SlideshowOpenedEvent -= HandleSlideshowOpenedEvent;
			slideshowController.SlideshowOpenedEvent += HandleSlideshowOpenedEvent;
			slideshowController.SlideshowClosedEvent -= HandleSlideshowClosedEvent;
			slideshowController.SlideshowClosedEvent += HandleSlideshowClosedEvent;
		}

		/// <summary>
		/// Load asset for a slideshow page item and notify listeners when the download is completed.
		/// </summary>
		/// <param name="loadableItem">The slideshow page item.</param>
		public void LoadAsset(SlideshowPageItemLoadable loadableItem, int pageNo)
		{
			// An item already in the page's list is not loaded again. It is added before Load, so
			// it is tracked even if the callback fires immediately.
			if (!pageItems.ContainsKey(pageNo))
			{
				pageItems[pageNo] = new List<SlideshowPageItemLoadable>();
			}
			if (!pageItems[pageNo].Contains(loadableItem))
			{
				pageItems[pageNo].Add(loadableItem);
				loadableItem.Loader.Load(loadableItem, HandleLoadableItemLoaded, pageNo);
			}
		}

		/// <summary>
		/// Load all the assets on a specific page in the slideshow.
		/// </summary>
		public void LoadAllPageAssets(Slideshow slideshow, int pageNo)
		{
			var slideshowPages = slideshow.SlideshowPages;
			// Out-of-range page numbers are ignored.
			if (pageNo >= 0 && pageNo < slideshowPages.Count)
			{
				var slideshowPage = slideshowPages[pageNo];
				foreach (var row in slideshowPage.SlideshowRows)
				{
					foreach (var item in row.SlideshowItems)
					{
						var loadableItem = item as SlideshowPageItemLoadable;
						if (loadableItem != null)
						{
							LoadAsset(loadableItem, pageNo);
						}
					}
				}
			}
		}

		/// <summary>
		/// Unloads all the loaded assets on a specific page in the slideshow.
		/// </summary>
		public void UnloadAllPageAssets(Slideshow slideshow, int pageNo)
		{
			var slideshowPages = slideshow.SlideshowPages;
			if (pageNo >= 0 && pageNo < slideshowPages.Count)
			{
				var slideshowPage = slideshowPages[pageNo];
				if (pageItems.ContainsKey(pageNo))
				{
					foreach (var row in slideshowPage.SlideshowRows)
					{
						foreach (var item in row.SlideshowItems)
						{
							var loadableItem = item as SlideshowPageItemLoadable;
							// Remove returns true only for tracked items, so untracked ones are
							// never unloaded.
							if (loadableItem != null && pageItems[pageNo].Remove(loadableItem))
							{
								loadableItem.Loader.Unload();
							}
						}
					}
					// The empty entry is dropped so ContainsKey means the page still has tracked
					// items.
					if (pageItems[pageNo].Count == 0)
					{
						pageItems.Remove(pageNo);
					}
				}
			}
		}

		/// <summary>
		/// Unloads all the assets for all the pages in the slideshow.
		/// </summary>
		public void UnloadAllAssets(Slideshow slideshow)
		{
			for (int pageNo = 0; pageNo < slideshow.SlideshowPages.Count; ++pageNo)
			{
				UnloadAllPageAssets(slideshow, pageNo);
			}
		}

		/// <summary>
		/// Unloads all the loaded assets.
		/// </summary>
		public void UnloadAllAssets()
		{
			foreach (var pageLoadables in pageItems.Values)
			{
				foreach (var loadable in pageLoadables)
				{
					loadable.Loader.Unload();
				}
			}
			
			// Cleared only after every tracked loader has been unloaded.
			pageItems.Clear();
		}

		/// <summary>
		/// Loads all the assets for all the pages in the slideshow.
		/// </summary>
		public void LoadAllAssets(Slideshow slideshow)
		{
			Log.Debug("SlideshowManager: LoadAllAssets(slideshow)");
			for (int pageNo = 0; pageNo < slideshow.SlideshowPages.Count; ++pageNo)
			{
				LoadAllPageAssets(slideshow, pageNo);
			}
		}

		/// <summary>
		/// Loads all the assets for all the slideshows.
		/// </summary>
		public void LoadAllAssets()
		{
			Log.Debug("SlideshowManager: LoadAllAssets()");
			foreach (var slideshow in appSetup.MagicLensApp.Slideshows)
			{
				LoadAllAssets(slideshow);
			}
		}

		/// <summary>
		/// Updates every loaded loadableItem by calling SlideshowLayer.UpdateLoadableItem.
		/// </summary>
		/// <param name="layer">The SlideshowLayer that should be updated.</param>
		internal void UpdateSlideshowItems(SlideshowLayer layer)
		{
			foreach (var pageLoadables in pageItems.Values)
			{
				foreach (var loadable in pageLoadables)
				{
					// Only items whose loader reports loaded are pushed to the layer.
					if (loadable.Loader.IsLoaded())
					{
						layer.UpdateLoadableItem(loadable);
					}
				}
			}
		}

		#region Event handling

		private void HandlePageShownEvent(object sender, SlideshowController.PageVisibleArgs e)
		{
			if (PageShownEvent != null)
				PageShownEvent(sender, e);
		}

		private void HandleSlideshowOpenedEvent(object sender, Slideshow slideshow)
		{
			// Opening the same layer repeatedly still lists it once.
			if (!listLayers.Contains(slideshow.Controller.Layer))
			{
				listLayers.Add(slideshow.Controller.Layer);
			}
			if (SlideshowOpenedEvent != null)
				SlideshowOpenedEvent(sender, slideshow);
		}

		private void HandleSlideshowClosedEvent(object sender, Slideshow slideshow)
		{
			if (listLayers.Contains(slideshow.Controller.Layer))
			{
				listLayers.Remove(slideshow.Controller.Layer);
			}
			if (SlideshowClosedEvent != null)
				SlideshowClosedEvent(sender, slideshow);
		}

		private void HandleLoadableItemLoaded(SlideshowPageItemLoadable loadableItem)
		{
			// Every open layer is refreshed, not only the one that requested the load.
			foreach(var layer in listLayers)
				layer.UpdateLoadableItem(loadableItem);
		}

		#endregion

		private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();
	}
}
