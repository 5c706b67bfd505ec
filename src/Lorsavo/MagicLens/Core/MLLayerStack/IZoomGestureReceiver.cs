/*
 * Zoom receiver that reports whether it can consume a zoom event, and handles one.
 */
using Lorsavo.MagicLens.Core.InputController;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{
	public interface IZoomGestureReceiver
	{
		bool CanConsumeZoom(ZoomEventData eventData);
		bool OnZoom(ZoomEventData eventData);
	}
}
