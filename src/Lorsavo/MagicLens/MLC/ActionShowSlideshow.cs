/*
 * Command that shows a slideshow by id, looking it up in the app on every Execute instead of
 * caching it.
 */
using Logger = Lorsavo.MagicLens.Core.Logger.Logger;
using LoggerFactory = Lorsavo.MagicLens.Core.Logger.LoggerFactory;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;

namespace Lorsavo.MagicLens.MLC
{
	public class ActionShowSlideshow : IExecutable
	{
		private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();
		private MagicLensApp app;
		private string slideshowId;

		public ActionShowSlideshow (MagicLensApp app, string slideshowId)
		{
			this.slideshowId = slideshowId;
			this.app = app;
		}

		public void Execute ()
		{
			Slideshow slideshow = app.Slideshows[slideshowId];
			// If the lookup gives null, the error is logged and nothing is shown.
			if(slideshow != null)
			{
				slideshow.Show ();
			}
			else 
			{
				Log.Error ("Could not show slideshow with id: " + slideshowId);
			}
		}
	}
}
