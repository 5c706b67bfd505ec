/*
 * Holds the inspector-assigned cameras and zoom gesture dispatcher that MLLayerBase reads;
 * RequireComponent makes Unity keep a ZoomGestureDispatcher on the same object.
 */
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{

	[RequireComponent(typeof(ZoomGestureDispatcher))]
	public class MLLayerBaseBehaviour : MonoBehaviourWithLogger
	{
		/// <summary>
		/// Order matters: MLLayerBase assigns depths in this order.
		/// </summary>
		[SerializeField]
		private System.Collections.Generic.List<Camera> cameras;

		[SerializeField]
		private ZoomGestureDispatcher zoomGestureDispatcher;

		[SerializeField]
		private bool useBackgroundEffect = true;

		public System.Collections.Generic.List<Camera> Cameras
		{
			get
			{
				return cameras;
			}
		}

		public ZoomGestureDispatcher ZoomGestureDispatcher
		{
			get
			{
				return zoomGestureDispatcher;
			}
		}
	}

}
