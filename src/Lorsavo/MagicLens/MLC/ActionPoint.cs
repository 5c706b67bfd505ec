/*
 * Represents a point in space with a transform, an optional model, a view and an optional
 * executable action. Initialize starts loading the model and, once the model reports it has
 * loaded, raises ActionPointLoadedEvent with this point. Show and Hide pass the point to the
 * assigned view's controller and record the action with the session manager; without a view they
 * only log a warning. DoAction runs the action item if one is set.
 */
using System;
using UnityEngine;
using Lorsavo.MagicLens.MLC.Session;

namespace Lorsavo.MagicLens.MLC
{
  /// <summary>
  /// An ActionPoint defines an explicit location in the scene/space ('point-of-interest')
  /// where to store/remember information and which could be the source of an interaction trigger
  /// </summary>
  public class ActionPoint : IEntity
  {
    public IExecutable ActionItem;

    private ISessionManager sessionManager;

    public ActionPoint(string id, ISessionManager sessionManager)
    {
      Id = id;
      this.sessionManager = sessionManager;
    }

    public string Id { get; private set; }
    public Vector3 Position { get; set; }
    public Vector3 Rotation { get; set; }
    public float Scale { get; set; }
    public View View { get; set; }

    public string IconId { get; set; }
    public string Label { get; set; }

    public UnityModel Model { get; set; }

    public global::ActionPointBehaviour ActionPointBehaviour { get; set; }

    public event EventHandler<ActionPointEventArgs> ActionPointLoadedEvent;

    public virtual void Initialize()
    {

      if (Model != null)
      {
        // Unsubscribing first stops repeated Initialize calls from attaching the handler twice,
        // which would raise ActionPointLoadedEvent more than once per load.
        Model.ModelLoadedEvent -= HandleModelLoaded;
        Model.ModelLoadedEvent += HandleModelLoaded;
        Model.Load();
      }

    }

    public void DoAction()
    {
      if (ActionItem != null)
      {
        ActionItem.Execute();
      }
      else
        Debug.LogWarning("no action item");
    }
    public void Show()
    {
      if (View == null)
      {
        Debug.LogWarning("Can not show action point because it is not assigned to a view");
        return;
      }

      // Show registers the point with the controller before making it visible, whereas Hide only
      // changes visibility.
      View.Controller.AddActionPoint(this);
      View.Controller.ShowActionPoint(this, true, false);
      sessionManager.LogEntry(this, ActionType.Show);
    }

    public void Hide()
    {
      if (View == null)
      {
        Debug.LogWarning("Can not hide action point because it is not assigned to a view");
        return;
      }

      View.Controller.ShowActionPoint(this, false, false);
      sessionManager.LogEntry(this, ActionType.Hide);
    }

    public Boolean IsActionPointLoaded()
    {
      // With no model there is nothing to wait for, so the point counts as loaded.
      if (Model == null)
        return true;

      // Depends on the ordering of EntityState values, so any state at or after Loaded passes.
      return Model.State >= EntityState.Loaded;

    }

    private void HandleModelLoaded(object sender, UnityModelEventArgs e)
    {

      ActionPointEventArgs args = new ActionPointEventArgs(this);

      // Copying the delegate to a local keeps the call valid if the last subscriber detaches
      // between the null check and the invocation.
      EventHandler<ActionPointEventArgs> handler = ActionPointLoadedEvent;
      if (handler != null)
      {
        handler(this, args);
      }

    }
  }
}
