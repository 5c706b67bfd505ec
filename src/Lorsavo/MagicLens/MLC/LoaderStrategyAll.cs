/*
 * Loading policy that keeps every slideshow asset loaded: whenever the setup reports the app as
 * loaded, it drops all assets and loads them all again.
 */
using System;
using Logger = Lorsavo.MagicLens.Core.Logger.Logger;
using LoggerFactory = Lorsavo.MagicLens.Core.Logger.LoggerFactory;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;

namespace Lorsavo.MagicLens.MLC
{
  public class LoaderStrategyAll : ISlideshowItemsLoaderStrategy
  {
    private IMagicLensSetup setup;
    private SlideshowManager slideshowManager;

    public LoaderStrategyAll (IMagicLensSetup setup, SlideshowManager slideshowManager)
    {
      this.setup = setup;
      this.setup.MagicLensAppLoadedEvent += HandleMagicLensAppLoadedEvent;
      this.slideshowManager = slideshowManager;
    }

    private void HandleMagicLensAppLoadedEvent (object sender, EventArgs e)
    {
      // Unloading first clears whatever an earlier app load left behind before the full reload.
      slideshowManager.UnloadAllAssets();
      slideshowManager.LoadAllAssets();
    }
  }
}
