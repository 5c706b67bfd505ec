/*
 * Loading policy that scopes assets to an open slideshow. All of a slideshow's assets load when it
 * opens and unload when it closes, and every asset is cleared when the app loads.
 */
using System;
using Logger = Lorsavo.MagicLens.Core.Logger.Logger;
using LoggerFactory = Lorsavo.MagicLens.Core.Logger.LoggerFactory;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;

namespace Lorsavo.MagicLens.MLC
{
  public class LoaderStrategySlideshowAll : ISlideshowItemsLoaderStrategy
  {
    private IMagicLensSetup setup;
    private SlideshowManager slideshowManager;

    public LoaderStrategySlideshowAll (IMagicLensSetup setup, SlideshowManager slideshowManager)
    {
      this.setup = setup;
      this.setup.MagicLensAppLoadedEvent += HandleMagicLensAppLoadedEvent;
      this.slideshowManager = slideshowManager;
      this.slideshowManager.SlideshowOpenedEvent += HandleSlideshowOpenedEvent;
      this.slideshowManager.SlideshowClosedEvent += HandleSlideshowClosedEvent;
    }

    private void HandleSlideshowOpenedEvent (object sender, Slideshow slideshow)
    {
      // The whole slideshow loads at once rather than page by page, so page changes inside an open
      // slideshow need no handling here.
      slideshowManager.LoadAllAssets(slideshow);
    }

    private void HandleSlideshowClosedEvent (object sender, Slideshow slideshow)
    {
      slideshowManager.UnloadAllAssets(slideshow);
    }

    private void HandleMagicLensAppLoadedEvent (object sender, EventArgs e)
    {
      // This clears the assets of every slideshow, so only slideshows opened afterwards have
      // assets loaded.
      slideshowManager.UnloadAllAssets();
    }
  }
}
