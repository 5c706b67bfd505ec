/*
 * Holds the settings of one panorama view point and forwards Show and Hide to its
 * ViewPointController after logging each action to the session manager. ViewPointController must
 * be assigned before Initialize, Show or Hide are called.
 */
namespace Lorsavo.MagicLens.MLC
{
	using Session;
	using UnityEngine;

	public class PanoPoint : IViewPoint, IEntity
	{
		public PanoPoint(string id, string name, View view, ISessionManager sessionManager)
		{
			Id = id;
			Name = name;
			View = view;
			SessionManager = sessionManager;

		}

		#region Implementation of IEntity

		public string Id { get; private set; }

		#endregion

		public string Name { get; private set; }

		public View View { get; private set; }
		public Vector3 Position { get; set; }
		/// <summary>
		/// Stays null until SetPanoramaModel is called; while it is null, Radius, Height and
		/// Position describe the panorama instead.
		/// </summary>
		public Model Model { get; private set; }

		public float Radius { get; set; }
		public float Height { get; set; }
		public float StartRotation { get; set; }
		public Vector2 HorizontalRange { get; set; }

		public IViewPointController ViewPointController { get; set; }
		public ISessionManager SessionManager { get; private set; }

		public void SetPanoramaModel(Model model)
		{
			Model = model;
		}

		public void Initialize()
		{
			// Passes itself so the controller can read Model, Radius and the other settings.
			ViewPointController.Initialize(this);
		}

		/// <summary>
		/// Show this PanoPoint
		/// </summary>
		public void Show()
		{
			SessionManager.LogEntry(this, ActionType.Show);
			ViewPointController.Show();
		}

		/// <summary>
		/// Hide this PanoPoint
		/// </summary>
		public void Hide()
		{
			SessionManager.LogEntry(this, ActionType.Hide);
			ViewPointController.Hide();
		}

	}
}
