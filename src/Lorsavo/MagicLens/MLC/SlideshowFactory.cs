/*
 * Builds a slideshow model from resource ids. Each image or video resource becomes one page
 * holding one row with one item. Then a controller is created and the slideshow is initialized,
 * which hands the slideshow to the controller and registers the controller with the slideshow
 * manager.
 */
using Logger = Lorsavo.MagicLens.Core.Logger.Logger;
using LoggerFactory = Lorsavo.MagicLens.Core.Logger.LoggerFactory;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;
using Lorsavo.MagicLens.Core.Utils;

namespace Lorsavo.MagicLens.MLC
{
  public class SlideshowFactory
  {
    private static ILogger Log = LoggerFactory.GetLoggerForClass();

    private IModelFactory modelFactory;
    private IControllerFactory controllerFactory;
    
    public SlideshowFactory (IModelFactory modelFactory, IControllerFactory controllerFactory)
    {
      this.modelFactory = modelFactory;
      this.controllerFactory = controllerFactory;
    }

    public Slideshow CreateSlideshow (string id, string name, MagicLensApp magicLensApp, params string[] resourceIds)
    {
      var slideshow = modelFactory.CreateSlideshow(id, name, magicLensApp);

      // Page ids are the slideshow id, a space and a counter starting at 1, such as "s 1" and "s
      // 2". The counter also advances for skipped resources, so a skipped second file leaves pages
      // "s 1" and "s 3".
      int imageCount = 1;
      foreach (var resourceId in resourceIds)
      {
        // Create the page
        string pageId = slideshow.Id + " " + imageCount++;
        var slideshowPage = modelFactory.CreateSlideshowPage(pageId, slideshow);
        var slideshowPageRow = modelFactory.CreateSlideshowPageRow(slideshowPage);

        // Create page item. Can be an image or video component, other file-types are unavailable.
        SlideshowPageItem slideshowPageItem = null;
        // FileUtils judges the type from the resource id; anything that is neither image nor video
        // leaves the item null.
        if (FileUtils.GetFileType (resourceId) == FileUtils.FileType.Image)
        {
          var image = modelFactory.CreateSlideshowPageItemImage (slideshowPageRow);
          image.Src = resourceId;

          slideshowPageItem = image;
        }
        else if (FileUtils.GetFileType (resourceId) == FileUtils.FileType.Video)
        {
          var video = modelFactory.CreateSlideshowPageItemVideo (slideshowPageRow);
          video.Src = resourceId;

          slideshowPageItem = video;
        }

        // The item, row and page are attached only for supported resources; the page and row
        // already built for a skipped resource are dropped.
        if (slideshowPageItem != null)
        {
          slideshowPageRow.SlideshowItems.Add (slideshowPageItem);
          slideshowPage.SlideshowRows.Add (slideshowPageRow);
          slideshow.SlideshowPages.Add (slideshowPage);
        }
        else
        {
          Log.ErrorFormat ("Can not add a slideshow page-item for the resource: '{0}'. Unsupported file-type.", resourceId);
        }
      }

      // The controller must be assigned before Initialize, which passes the slideshow on to it.
      slideshow.Controller = controllerFactory.CreateSlideshowController (slideshow);
      slideshow.Initialize();

      return slideshow;
    }
  }
}
