/*
 * Command that hides a slideshow. It holds either the slideshow itself or an app and an id, and in
 * the id case it finds the slideshow when Execute runs. SlideshowController pushes one onto the
 * history stack when it opens a slideshow.
 */
using Logger = Lorsavo.MagicLens.Core.Logger.Logger;
using LoggerFactory = Lorsavo.MagicLens.Core.Logger.LoggerFactory;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;

namespace Lorsavo.MagicLens.MLC
{
  public class ActionHideSlideshow : IExecutable
  {
    private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();
    private Slideshow slideshow;
    private MagicLensApp app;
    private string slideshowId;

    public ActionHideSlideshow (Slideshow slideshow)
    {
        this.slideshow = slideshow;
        app = slideshow.MagicLensApp;
        slideshowId = slideshow.Id;
    }

    public ActionHideSlideshow (MagicLensApp app, string slideshowId)
    {
        this.slideshowId = slideshowId;
        this.app = app;
    }

    public void Execute ()
    {
      // The id-only constructor looks the slideshow up here and keeps the result in the field, so
      // later executions skip the lookup.
      if (slideshow == null)
      {
        slideshow = app.Slideshows[slideshowId];
        if (slideshow == null)
        {
          Log.Error ("Could not hide slideshow with id: " + slideshowId);
          return;
        }
      }

      slideshow.Hide ();
    }
  }
}
