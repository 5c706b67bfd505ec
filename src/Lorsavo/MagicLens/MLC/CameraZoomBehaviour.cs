/*
 * Drives a ScreenSpaceZoom from pinch and pan gestures and eases it back to unzoomed. OnZoom turns
 * changes in two-finger distance into zoom steps around the fingers' midpoint, and one-finger
 * moves into screen-normalized pans. It also hands input to the ZoomPanBehaviour when zoomed in,
 * or to the SnapScrollRect otherwise. ResetZoom records the current scale and center and starts a
 * fader whose callback moves them back to scale 1 and center zero. Changes made by gestures, by
 * ZoomPan and by the reset fader raise ZoomChangedEvent with the zoomer's projection matrix.
 */
using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.UI;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Experience.ObjectFader;
using Lorsavo.MagicLens.Experience.ScreenSpaceZooming;
using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public class CameraZoomBehaviour : MonoBehaviourWithLogger, IZoomGestureReceiver
    {
        public event EventHandler<ZoomChangedEventArgs> ZoomChangedEvent;

        [SerializeField]
        private ScreenSpaceZoom zoomer;

        [SerializeField]
        private float resetZoomDuration = 0.5f;

        [SerializeField]
        private ZoomPanBehaviour zoomPanBehaviour;

        [SerializeField]
        private SnapScrollRect snapScrollRect;

        /// <summary>
        /// True while a gesture is acting on a magnified view; ResetZoom clears it.
        /// </summary>
        public bool IsZooming { get; private set; }

        public float ZoomScale { get { return zoomer.Scale; } }

        public Vector2 ZoomCenter { get { return zoomer.Center; } }

        private Fader resetZoomFader;

        private float zoomScaleStart;
        private Vector2 zoomCenterStart;

        public void SetZoom(float scale, Vector2 center)
        {
            zoomer.Scale = scale;
            zoomer.Center = center;
        }

        public bool CanConsumeZoom(ZoomEventData eventData)
        {
            // A gesture is accepted when the view is already zoomed in, when it spreads the
            // fingers (factor at least 1), or while a zoom is in progress; an inward pinch at
            // scale 1 is refused.
            return zoomer.Scale > 1 || eventData.ZoomFactor >= 1 || IsZooming;
        }

        public bool OnZoom(ZoomEventData eventData)
        {
            // Initialize creates the reset fader here, so ResetZoom has nothing to run until the
            // first gesture arrives.
            Initialize();

            resetZoomFader.SetFaderValue(FadeState.In, 0.0f);

            if (eventData.State == GestureState.Began)
            {
                // When a gesture begins, zooming counts as active only if the view is already
                // magnified.
                IsZooming = zoomer.Scale > 1;
            }
            else if (eventData.State == GestureState.Changed)
            {
                // While the gesture moves, input goes to ZoomPanBehaviour when the scale is above
                // 1, and back to the scroll rect otherwise.
                if (zoomer.Scale > 1)
                    EnableZoomPan(true);
                else
                    EnableZoomPan(false);
            }

            if (!IsZooming)
            {
                // When not zooming, an inward pinch is rejected. Otherwise IsZooming is set from
                // the scale before this step's zoom is applied, so the first spreading step at
                // scale 1 still returns false.
                if (eventData.ZoomFactor < 1)
                    return false;

                IsZooming = zoomer.Scale > 1;
            }

            if (eventData.IsPan)
            {
                // The pixel delta becomes a screen fraction; a 192 px move on a 1920 px wide
                // screen gives 0.1.
                Vector2 delta = Vector2.Scale(eventData.FirstPoint.delta, new Vector2(1.0f / Screen.width, 1.0f / Screen.height));

                zoomer.Move(delta);
            }
            else
            {
                // The zoom step is the ratio of finger distances; fingers moving from 100 px to
                // 120 px apart zoom by 1.2 around their midpoint.
                float previousDist = Vector2.Distance(eventData.FirstPoint.position - eventData.FirstPoint.delta, eventData.SecondPoint.position - eventData.SecondPoint.delta);
                float currentDist = Vector2.Distance(eventData.FirstPoint.position, eventData.SecondPoint.position);

                Vector2 zoomCenter = (eventData.FirstPoint.position + eventData.SecondPoint.position) * 0.5f;

                // The step is skipped when the fingers previously touched the same point, which
                // avoids dividing by zero.
                if (previousDist != 0)
                    zoomer.Zoom(currentDist / previousDist, zoomCenter);
            }

            OnZoomChanged();

            return IsZooming;
        }

        /// <summary>
        /// Pan the zommer's Center based on delta.
        /// This is only used for zoompan behaviour
        /// </summary>
        /// <param name="inputDelta">input movement</param>
        public void ZoomPan(Vector2 inputDelta)
        {
            Vector2 delta = Vector2.Scale(inputDelta, new Vector2(1.0f / Screen.width, 1.0f / Screen.height));

            zoomer.Move(delta);

            OnZoomChanged();
        }

        public void ResetZoom()
        {
            // Returns early if no gesture has yet created the fader, or if the view is not zoomed
            // in.
            if (resetZoomFader == null || zoomer.Scale <= 1)
                return;

            IsZooming = false;

            zoomScaleStart = zoomer.Scale;
            zoomCenterStart = zoomer.Center;

            resetZoomFader.FadeIn(resetZoomDuration, null);

            EnableZoomPan(false);
        }

        private void OnZoomChanged()
        {
            var handler = ZoomChangedEvent;
            if (handler != null)
            {
                var eventArgs = new ZoomChangedEventArgs();

                eventArgs.TRSMatrix = zoomer.GetProjectionMatrix();

                handler(this, eventArgs);
            }
        }

        private void Initialize()
        {
            resetZoomFader = Fader.Create(this);
            resetZoomFader.FadeInEvent += HandleFader;
        }

        private void HandleFader(object sender, FadeEventArgs e)
        {
            // Interpolates from the recorded start; with a start scale of 3, a fade value of 0.5
            // gives a scale of 2 and a center halfway to zero.
            var scale = Mathf.Lerp(zoomScaleStart, 1.0f, e.FadeValue);
            var center = Vector2.Lerp(zoomCenterStart, Vector2.zero, e.FadeValue);

            zoomer.Scale = scale;
            zoomer.Center = center;

            OnZoomChanged();
        }

        private void EnableZoomPan(bool isZooming)
        {
            if (isZooming)
            {
                EnableZoomPanBehaviour(true);
                EnableSnapScrollRect(false);
            }
            else
            {
                EnableZoomPanBehaviour(false);
                EnableSnapScrollRect(true);
            }
        }

        private void EnableZoomPanBehaviour(bool isEnable)
        {
            if (zoomPanBehaviour == null)
                return;

            zoomPanBehaviour.enabled = isEnable;
        }

        private void EnableSnapScrollRect(bool isEnable)
        {
            if (snapScrollRect == null)
                return;

            snapScrollRect.IsInteractive = isEnable;
        }
    }
}
