/*
 * Moves and uniformly scales this object's transform over a transition. TransitionStart fixes the
 * move endpoints, converting them from canvas-relative units when IsPositionNormalized is set, and
 * each update lerps the local position (only when IsMoving) and the scale by normalized time;
 * scale defaults to growing from 0.001 to 1.
 */
using UnityEngine;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{
	/// <summary>
	/// Basic gameobject translation tansition, implementing IMLLayerTransition functions.
	/// </summary>
	public class RectTransformTransition: BaseMonoBehaviourTransition
	{
        #region Constructors

        public RectTransformTransition()
        {
            StartScale = 0.001f;
            EndScale = 1f;
        }

		#endregion

		#region Public members

		public bool IsMoving
		{
			get;
			set;
		}

		public bool IsPositionNormalized
        {
            get;
            set;
        }

		public Vector3 StartPosition
		{
			get;
			set;
		}

		public Vector3 EndPosition
		{
			get;
			set;
		}

		public float StartScale
		{
			get;
			set;
		}

		public float EndScale
		{
			get;
			set;
		}

        public override void TransitionStart (bool isFadingIn)
		{
			base.TransitionStart (isFadingIn);

            if (IsPositionNormalized)
            {
                // Endpoints are computed once per start, so later changes to StartPosition,
                // EndPosition or the canvas size take effect only at the next start.
                CalculateUnnormalizedPositions();
            }
            else
            {
                moveStart = StartPosition;
                moveEnd = EndPosition;
            }
		}

		public override void UpdateTransition(float normalizedTime, bool isFadingIn)
        {
			if (IsMoving)
			{
				transform.localPosition = Vector3.Lerp(moveStart, moveEnd, normalizedTime);
			}

			float lerpedScale = Mathf.Lerp(StartScale, EndScale, normalizedTime);
			transform.localScale = new Vector3(lerpedScale, lerpedScale, lerpedScale);
		}

		#endregion

		#region Private members

		private void CalculateUnnormalizedPositions()
        {
            // Needs a Canvas on this object or one of its parents.
            RectTransform canvasRect = transform.GetComponentInParent<Canvas>().transform as RectTransform;
            moveStart = GetUnnormalizedPosition(StartPosition, canvasRect.rect);
            moveEnd = GetUnnormalizedPosition(EndPosition, canvasRect.rect);
        }

        private Vector3 GetUnnormalizedPosition(Vector3 position, Rect rect)
        {
            // Normalized -1..1 maps to plus or minus half the canvas size: on an 800 by 600
            // canvas, (0.5, -1) becomes (200, -300), and z is dropped to 0.
            float unnormalizedX = position.x * (rect.width / 2f);
            float unnormalizedY = position.y * (rect.height / 2f);

            return new Vector3(unnormalizedX, unnormalizedY);
        }

		private Vector3 moveStart;
		private Vector3 moveEnd;

        #endregion
    }
}
