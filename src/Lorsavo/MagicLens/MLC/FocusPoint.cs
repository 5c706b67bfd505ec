using Lorsavo.MagicLens.MLC.Session;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Defines a focus point that a view can focus on, either a position or a model.
    /// </summary>
    public class FocusPoint : IViewPoint, IEntity
    {
        /// <summary>
        /// Model stays null and ViewPointController stays unset until assigned later; Initialize,
        /// Show and Hide all need the controller.
        /// </summary>
        public FocusPoint(string id, string name, View view, ISessionManager sessionManager)
        {
            Id = id;
            Name = name;
            View = view;
            SessionManager = sessionManager;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public Model Model { get; private set; }

        public View View { get; private set; }

        public Vector3 Position { get; set; }

        public Vector3 RotationAngles { get; set; }

        public float ScreenCoverage { get; set; }

        public float ScreenDistance { get; set; }

        public Vector2 HorizontalRange { get; set; }

        public Vector2 VerticalRange { get; set; }

        public Quaternion Rotation { get; set; }

        public Vector3 CameraPosition { get; set; }

        public FocusPointType FocusPointType { get; private set; }

        /// <summary>
        /// Gets or sets the view point controller.
        /// </summary>
        /// <value>
        /// The view point controller.
        /// </value>
        public IViewPointController ViewPointController { get; set; }

        /// <summary>
        /// Gets the session manager.
        /// </summary>
        /// <value>
        /// The session manager.
        /// </value>
        public ISessionManager SessionManager { get; private set; }

        /// <summary>
        /// Model is left as it was, but the type switch makes the controller ignore it.
        /// </summary>
        public void SetFocusToPosition(Vector3 position, Quaternion rotation)
        {
            FocusPointType = FocusPointType.Position;
            Position = position;
            Rotation = rotation;
        }

        /// <summary>
        /// Position and Rotation are kept: for a model focus the controller replaces Position with
        /// the model's bounds centre but still uses Rotation for the viewing direction.
        /// </summary>
        public void SetFocusToModel(Model model)
        {
            FocusPointType = FocusPointType.Model;
            Model = model;
        }

        public void Initialize()
        {
            ViewPointController.Initialize(this);
        }

        public void Show()
        {
            // The session entry is written before the controller acts.
            SessionManager.LogEntry(this, ActionType.Show);
            ViewPointController.Show();
        }

        public void Hide()
        {
            SessionManager.LogEntry(this, ActionType.Hide);
            ViewPointController.Hide();
        }
    }
}
