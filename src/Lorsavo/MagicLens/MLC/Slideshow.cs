using System.Collections.Generic;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.MLC.Session;
using UnityEngine;
using Logger = Lorsavo.MagicLens.Core.Logger.Logger;
using LoggerFactory = Lorsavo.MagicLens.Core.Logger.LoggerFactory;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;


namespace Lorsavo.MagicLens.MLC
{
  /// <summary>
  /// Represents a slideshow made of pages, shown and hidden through its controller.
  /// </summary>
  public class Slideshow : IEntity
  {
    public Slideshow (string id, string name, MagicLensApp magicLensApp, ISessionManager sessionManager)
    {
      this.MagicLensApp = magicLensApp;

      Id = id;
      Name = name;

      SlideshowPages = new List<SlideshowPage> ();
      this.sessionManager = sessionManager;
    }

    public string Id { get; private set; }
    public string Name { get; private set; }
    public MagicLensApp MagicLensApp { get; private set; }
    public List<SlideshowPage> SlideshowPages { get;  set; }
    public SlideshowController Controller { get; set; }
    private ISessionManager sessionManager;

    /// <summary>
    /// Controller must already be set, as SlideshowFactory does before calling this.
    /// </summary>
    public virtual void Initialize ()
    {
      Controller.Initialize(this);
    }

    /// <summary>
    /// Opens the slideshow at the first page.
    /// </summary>
    public void Show ()
    {
      Show(0);
    }

    /// <summary>
    /// Opens the slideshow at the specified page if open, otherwise slideshow will be opened at the given page.
    /// </summary>
    /// <param name="page">Page.</param>
    public void Show (int page)
    {
      // A Show entry is logged even when the controller only changes the page of an already open
      // slideshow.
      sessionManager.LogEntry(this, ActionType.Show);
      Controller.Show(page);
    }

    /// <summary>
    /// Closes the slideshow
    /// </summary>
    public void Hide ()
    {
      // Logged before hiding, even when the controller has no layer to hide.
      sessionManager.LogEntry(this, ActionType.Hide);
      Controller.Hide();
    }

    /// <summary>
    /// Set the open page of the slideshow if it's open
    /// </summary>
    public void SetPage (int page)
    {
      // Page changes made here add no session entry.
      Controller.SetPage(page);
    }
  }
}
