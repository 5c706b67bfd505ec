/*
 * Interpolates a 2D position and scale between start and end values and publishes each step as a
 * TRS matrix through ProjectionTransitionUpdateEvent; the class itself applies the matrix nowhere.
 * Start values come from the inspector or from SetStartRectTransform, which converts a
 * RectTransform's bounds into the same units, and the end defaults to zero position and unit
 * scale, which yields the identity matrix at t = 1.
 */
using System;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using Lorsavo.MagicLens.MLC;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{
	/// <summary>
	/// Transition class with focus on perspective matrix projection transition.
	/// </summary>
	public class ProjectionTransition: BaseMonoBehaviourTransition, IMLLayerTransition
	{
		public event EventHandler<ProjectionTransitionEventArgs> ProjectionTransitionUpdateEvent;

		#region Fields

		[SerializeField]
		private Vector2 startPosition;

		[SerializeField]
		private Vector2 startScale;

		private Vector3 currentPosition;

		private Vector3 currentScale;

		/// <summary>
		/// Lower bound for each scale axis, so a zero or negative lerped scale, for example a start
		/// scale of 0 at t = 0, becomes 0.001 rather than collapsing the matrix.
		/// </summary>
		private readonly float minScale = 0.001f;

		#endregion

        #region Constructors

        public ProjectionTransition()
		{
			EndPosition = Vector2.zero;
			EndScale = Vector2.one;
			currentPosition = Vector3.zero;
			currentScale = Vector3.one;
		}

		#endregion

		#region Public methods

		public Vector2 StartPosition
		{
			get
			{
				return startPosition;
			}
			set
			{
				startPosition = value;
			}
		}

		public Vector2 StartScale
		{
			get
			{
				return startScale;
			}
			set
			{
				startScale = value;
			}
		}

		public Vector2 EndPosition
		{
			get;
			set;
		}

		public Vector2 EndScale
		{
			get;
			set;
		}

		public override void UpdateTransition(float normalizedTime, bool isFadingIn)
		{
			Vector2 nextScale = Vector2.Lerp(startScale, EndScale, normalizedTime);
			Vector2 nextPosition = Vector2.Lerp(startPosition, EndPosition, normalizedTime);

			currentPosition = new Vector3(nextPosition.x, nextPosition.y, 0);
			currentScale = new Vector3(Mathf.Max(nextScale.x, minScale), Mathf.Max(nextScale.y, minScale), 1);

			Matrix4x4 trsMatrix = Matrix4x4.TRS(currentPosition, Quaternion.identity, currentScale);
			OnTransitionMatrixChanged(trsMatrix);
		}

		public void SetStartRectTransform(RectTransform rt)
		{
			Bounds modelBounds = new Bounds();
			// Start values change only when the absolute bounds are found; otherwise the previous
			// start position and scale stay.
			if (rt.CalculateAbsolutePosition(ref modelBounds))
			{
                Vector2 screenSize = new Vector2(Constants.GuiWidth, Constants.GuiHeight);

				Vector3 center = modelBounds.center;
				// The bounds.center returns a world position value from -1 to 1 in the x axis with a canvas size between 0 and width in the y axis.
                // Normalize both x and y axis and offset them.
                center.x *= 2f / screenSize.x;
                center.y *= 2f / screenSize.y;
				startPosition = center;

				// Scale is the bounds' share of the GUI size: with a 1000 by 500 GUI, bounds 500
				// by 250 centered at (250, -125) give scale (0.5, 0.5) and position (0.5, -0.5).
				startScale.x = modelBounds.size.x / screenSize.x;
				startScale.y = modelBounds.size.y / screenSize.y;
			}
        }

		#endregion

		#region Private methods
		private void OnTransitionMatrixChanged(Matrix4x4 trsMatrix)
		{
            // Copying the delegate first means an unsubscribe between the check and the call
            // cannot leave a null handler.
            EventHandler<ProjectionTransitionEventArgs> handler = ProjectionTransitionUpdateEvent;
            if(handler != null)
			{
				ProjectionTransitionEventArgs transitionEventArgs = new ProjectionTransitionEventArgs();
				transitionEventArgs.TRSMatrix = trsMatrix;
				handler(this, transitionEventArgs);
            }
		}
		#endregion
	}
}
