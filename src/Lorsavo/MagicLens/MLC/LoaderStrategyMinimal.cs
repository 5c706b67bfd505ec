/*
 * Loading policy that keeps only visible pages loaded. Assets are cleared when the app loads, and
 * after that each page's assets are loaded or unloaded as the slideshow manager reports the page
 * becoming visible or hidden.
 */
using System;
using Logger = Lorsavo.MagicLens.Core.Logger.Logger;
using LoggerFactory = Lorsavo.MagicLens.Core.Logger.LoggerFactory;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;

namespace Lorsavo.MagicLens.MLC
{
  public class LoaderStrategyMinimal : ISlideshowItemsLoaderStrategy
  {
    private IMagicLensSetup setup;
    private SlideshowManager slideshowManager;

    public LoaderStrategyMinimal (IMagicLensSetup setup, SlideshowManager slideshowManager)
    {
      this.setup = setup;
      this.setup.MagicLensAppLoadedEvent += HandleMagicLensAppLoadedEvent;

      this.slideshowManager = slideshowManager;
      this.slideshowManager.PageShownEvent += HandlePageShownEvent;
    }

    private void HandlePageShownEvent (object sender, SlideshowController.PageVisibleArgs e)
    {
      // The same event carries both shown and hidden pages, so this one handler loads or unloads
      // that page number.
      if (e.Visible)
      {  
        slideshowManager.LoadAllPageAssets(e.Slideshow, e.PageNo);
      }
      else
      {
        slideshowManager.UnloadAllPageAssets(e.Slideshow, e.PageNo);
      }
    }

    private void HandleMagicLensAppLoadedEvent (object sender, EventArgs e)
    {
      slideshowManager.UnloadAllAssets();
    }
  }
}
