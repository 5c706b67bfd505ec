/*
 * Loading policy that keeps a three-page window around the visible page. When a page becomes
 * visible, loaded pages outside the window are unloaded and the pages before, at and after it are
 * loaded. Closing a slideshow or loading the app unloads assets and empties the record of loaded
 * pages.
 */
using System;
using System.Collections.Generic;
using Logger = Lorsavo.MagicLens.Core.Logger.Logger;
using LoggerFactory = Lorsavo.MagicLens.Core.Logger.LoggerFactory;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;

namespace Lorsavo.MagicLens.MLC
{
  public class LoaderStrategyTweaked : ISlideshowItemsLoaderStrategy
  {
    private IMagicLensSetup setup;
    private SlideshowManager slideshowManager;
    /// <summary>
    /// Holds page numbers only, not which slideshow they belong to, which is why closing a
    /// slideshow clears it.
    /// </summary>
    private HashSet<int> loadedPages;

    public LoaderStrategyTweaked (IMagicLensSetup setup, SlideshowManager slideshowManager)
    {
      this.setup = setup;
      this.setup.MagicLensAppLoadedEvent += HandleMagicLensAppLoadedEvent;
      this.slideshowManager = slideshowManager;
      this.slideshowManager.PageShownEvent += HandlePageShownEvent;
      this.slideshowManager.SlideshowClosedEvent += HandleSlideshowClosedEvent;
      this.loadedPages = new HashSet<int> ();
    }

    private void HandlePageShownEvent (object sender, SlideshowController.PageVisibleArgs e)
    {
      // Hidden-page events are ignored; pages are unloaded only when another page becomes visible.
      if (e.Visible)
      {
        UnloadPages(e.Slideshow, e.PageNo);

        // For example, showing page 5 loads pages 4, 5 and 6 and records all three.
        slideshowManager.LoadAllPageAssets(e.Slideshow , e.PageNo - 1);
        slideshowManager.LoadAllPageAssets(e.Slideshow , e.PageNo);
        slideshowManager.LoadAllPageAssets(e.Slideshow , e.PageNo + 1);

        loadedPages.Add(e.PageNo - 1);
        loadedPages.Add(e.PageNo);
        loadedPages.Add(e.PageNo + 1);
      }
    }

    private void HandleSlideshowClosedEvent (object sender, Slideshow slideshow)
    {
      slideshowManager.UnloadAllAssets(slideshow);
      loadedPages.Clear();
    }

    private void HandleMagicLensAppLoadedEvent (object sender, EventArgs e)
    {
      slideshowManager.UnloadAllAssets();
      loadedPages.Clear();
    }

    private void UnloadPages(Slideshow slideshow, int currentPageNumber)
    {
      foreach(int i in loadedPages)
      {
        // Window test: with current page 5, pages 4 to 6 stay loaded, while pages 2 or 8 are
        // unloaded.
        if (i < currentPageNumber - 1 || i > currentPageNumber + 1)
        {
          slideshowManager.UnloadAllPageAssets(slideshow, i);
        }
      }
      
      // The removal comes after the loop because a HashSet cannot be changed while it is being
      // enumerated.
      loadedPages.RemoveWhere(pageNumber => pageNumber < currentPageNumber - 1 || pageNumber > currentPageNumber + 1);
    }
  }
}
