using System;
using Logger = Lorsavo.MagicLens.Core.Logger.Logger;
using LoggerFactory = Lorsavo.MagicLens.Core.Logger.LoggerFactory;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;

namespace Lorsavo.MagicLens.MLC
{
  public class LoaderStrategySlideshowAll : ISlideshowItemsLoaderStrategy
  {
    private IMagicLensSetup setup;
    private SlideshowManager slideshowController;

    public LoaderStrategySlideshowAll (IMagicLensSetup setup, SlideshowManager slideshowController)
    {
      this.setup = setup;
      this.setup.MagicLensAppLoadedEvent += HandleMagicLensAppLoadedEvent;
      this.slideshowController = slideshowController;
      this.slideshowController.SlideshowOpenedEvent += HandleSlideshowOpenedEvent;
      this.slideshowController.SlideshowClosedEvent += HandleSlideshowClosedEvent;
    }

    private void HandleSlideshowOpenedEvent (object sender, Slideshow slideshow)
    {
      slideshowController.LoadAllAssets(slideshow);
    }

    private void HandleSlideshowClosedEvent (object sender, Slideshow slideshow)
    {
      slideshowController.UnloadAllAssets(slideshow);
    }

    private void HandleMagicLensAppLoadedEvent (object sender, EventArgs e)
    {
      slideshowController.UnloadAllAssets();
    }
  }
}
