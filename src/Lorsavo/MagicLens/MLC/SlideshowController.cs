/*
 * Drives one slideshow's time on screen. Show pushes the hide action onto the history stack,
 * acquires a SlideshowLayer, wires layer and language events, and raises the opened event. Hide
 * starts the layer's fade-out, and the fade-out-end handler pops the hide action, releases the
 * layer, raises the closed event and clears Layer. Initialize must run before Show. Page
 * visibility changes are logged and re-raised as PageShownEvent.
 */
using System;
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.UI;
using Lorsavo.MagicLens.Experience;
using ObjectFader = Lorsavo.MagicLens.Experience.ObjectFader;
using Lorsavo.MagicLens.MLC.Session;
using Logger = Lorsavo.MagicLens.Core.Logger.Logger;
using LoggerFactory = Lorsavo.MagicLens.Core.Logger.LoggerFactory;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;

namespace Lorsavo.MagicLens.MLC
{
  public class SlideshowController
  {
    private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

    public event EventHandler<PageVisibleArgs> PageShownEvent;

    public event Action<object, Slideshow> SlideshowOpenedEvent;
    public event Action<object, Slideshow> SlideshowClosedEvent;

    /// <summary>
    /// Set from a successful Show until the layer's fade-out ends; most methods check it to decide
    /// whether the slideshow is open.
    /// </summary>
    public SlideshowLayer Layer { get; private set; }
    public ActionHideSlideshow HideAction { get; private set; }

    private ISessionManager sessionManager;
    private SlideshowManager slideshowManager;
    private LayerStackManager layerStackManager;
    private Slideshow slideshow;
    private ILocalizationManager localizationManager;
    private HistoryStack historyStack;

    public SlideshowController (SlideshowManager slideshowManager, ISessionManager sessionManager, LayerStackManager layerStackManager, ILocalizationManager localizationManager, HistoryStack historyStack)
    {
      this.slideshowManager = slideshowManager;
      this.sessionManager = sessionManager;
      this.layerStackManager = layerStackManager;
      this.localizationManager = localizationManager;
      this.historyStack = historyStack;
    }

    public virtual void Initialize (Slideshow slideshow)
    {
      this.slideshow = slideshow;
      slideshowManager.RegisterSlideshowController (this);

      // Built with the slideshow itself, so executing it needs no lookup by id; the fade-out
      // handler compares the top of the history stack against this instance.
      HideAction = new ActionHideSlideshow(slideshow);
    }

    public void Show (int page)
    {
      if (Layer != null)
      {
        // A layer that is fading out or hidden is still held until its fade-out end, so Show then
        // does nothing instead of acquiring a second layer. Otherwise the open slideshow just
        // moves to the requested page.
        if (Layer.Transition.TransitionState != ObjectFader.FadeState.HIDING &&
            Layer.Transition.TransitionState != ObjectFader.FadeState.HIDDEN)
        {
          Log.Info ("Slideshow is already open. Just going to page: " + page);
          Layer.SetPage (page);
        }
        return;
      }

      this.historyStack.Push(HideAction);

      Layer = layerStackManager.AcquireLayer<SlideshowLayer>();
      if (Layer != null)
      {
        // Removing each handler before adding it keeps a reused layer, or the shared localization
        // manager, from calling a handler twice.
        Layer.FadeOutEndEvent -= HandleLayerFadeOutEndEvent;
        Layer.FadeOutEndEvent += HandleLayerFadeOutEndEvent;
        Layer.PageVisibilityChangedEvent -= HandlePageChangedEvent;
        Layer.PageVisibilityChangedEvent += HandlePageChangedEvent;
        localizationManager.LanguageChangedEvent -= HandleLanguageChanged;
        localizationManager.LanguageChangedEvent += HandleLanguageChanged;

        Layer.Show (slideshow, page);

        OnSlideshowOpenedEvent (slideshow);

        slideshowManager.UpdateSlideshowItems (Layer);
      }
    }

    public void Hide ()
    {
      // The language handler is detached at once rather than at fade-out end, so a language switch
      // during the fade no longer reloads assets.
      localizationManager.LanguageChangedEvent -= HandleLanguageChanged;
      if (Layer != null)
      {
        Layer.Hide ();
      }
      else
      {
        Log.Error("Layer = null!");
      }
    }

    public void SetPage (int page)
    {
      if (Layer != null)
      {
        Layer.SetPage (page);
      }
      else
      {
        Log.Error("Layer = null!");
      }
    }

    #region Event callbacks
    private void HandleLayerFadeOutEndEvent (object sender, MLLayerStack.LayerStackArgs e)
    {
      // The stack is popped only when the hide action is on top, so an entry pushed later stays on
      // the stack.
      if(this.historyStack.Peek() == this.HideAction)
      {
        this.historyStack.Pop();
      }
      Layer.FadeOutEndEvent -= HandleLayerFadeOutEndEvent;
      Layer.PageVisibilityChangedEvent -= HandlePageChangedEvent;
      localizationManager.LanguageChangedEvent -= HandleLanguageChanged;

      // Layer is still read for its slideshow after being released, and it is cleared only after
      // the closed event, so closed-event handlers run while Layer is set.
      layerStackManager.Release<SlideshowLayer> (Layer);
      
      OnSlideshowClosedEvent(Layer.Slideshow);
      Layer = null;
    }

    private void HandlePageChangedEvent (object sender, int pageNo, bool visible)
    {
      // pageNo indexes SlideshowPages directly, so the layer's page numbers are zero-based
      // positions in that list.
      sessionManager.LogEntry(slideshow.SlideshowPages[pageNo], visible ? ActionType.Show : ActionType.Hide);
      slideshow.SlideshowPages[pageNo].Builder.EnableLoadingAnimation(visible);
      if (Layer != null)
      {
        OnPageVisibilityChanged(Layer.Slideshow, pageNo, visible);
      }
    }
    
    private void HandleLanguageChanged(ILocalizationManager sender, string languageCode)
    {
      if(Layer != null)
      {
        Log.Info ("Language changed: " + languageCode);
        // On a language switch, all of this slideshow's assets are unloaded, only the current page
        // is loaded back, and the layer's items are updated, whatever loader strategy is in use.
        slideshowManager.UnloadAllAssets(slideshow);
        slideshowManager.LoadAllPageAssets(slideshow, Layer.CurrentPage);
        slideshowManager.UpdateSlideshowItems (Layer);
      }
    }
    #endregion

    #region Event-dispatchers
    private void OnPageVisibilityChanged (Slideshow slideshow, int page, bool visibility)
    {
      // Copying the delegate to a local before the null check avoids a race with a handler being
      // removed between the check and the call.
      var evt = PageShownEvent;
      if (evt != null)
      {
        evt (this, new PageVisibleArgs(slideshow, page, visibility));
      }
    }

    private void OnSlideshowOpenedEvent (Slideshow slideshow)
    {
      var evt = SlideshowOpenedEvent;
      if (evt != null)
        evt (this, slideshow);
    }

    private void OnSlideshowClosedEvent (Slideshow slideshow)
    {
      var evt = SlideshowClosedEvent;
      if (evt != null)
        evt (this, slideshow);
    }
    #endregion

    /// <summary>
    /// Event data for PageShownEvent: the slideshow, the zero-based page, and whether the page
    /// became visible or hidden.
    /// </summary>
    public class PageVisibleArgs : EventArgs
    {
      public readonly int PageNo;
      public readonly Slideshow Slideshow;
      public readonly bool Visible;

      public PageVisibleArgs (Slideshow slideshow, int pageNo, bool visible)
      {
        this.PageNo = pageNo;
        this.Slideshow = slideshow;
        this.Visible = visible;
      }
    }
  }
}
