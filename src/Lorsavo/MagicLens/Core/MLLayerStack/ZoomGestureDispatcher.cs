/*
 * Routes each zoom event to at most one receiver at a time and rewrites its gesture state for that
 * receiver. receivers and wasConsumings are parallel lists kept aligned by index, and the flag
 * marks the receiver that currently holds the gesture. OnZoom first polls every receiver's
 * CanConsumeZoom and then walks the list in order. The earliest receiver able to consume gets
 * Start or Continue, and any other receiver that held the gesture is sent Stop, so list order acts
 * as priority.
 */
using Lorsavo.MagicLens.Core.InputController;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{
    /// <summary>
    ///     A class to dispatch zoom gestures to a list of event receivers. <see cref="IZoomGestureHandler"/>, <see cref="IZoomGestureReceiver"/>
    /// </summary>
    public class ZoomGestureDispatcher : MonoBehaviour, IZoomGestureHandler
    {
        List<IZoomGestureReceiver> receivers = new List<IZoomGestureReceiver>();
        /// <summary>
        /// Parallel to receivers: every add, insert and remove changes both lists at the same
        /// index.
        /// </summary>
        List<bool> wasConsumings = new List<bool>();

        public void RemoveAllReceivers()
        {
            receivers.Clear();
            wasConsumings.Clear();
        }

        public void AddGestureReceiver(IZoomGestureReceiver receiver)
        {
            receivers.Add(receiver);
            wasConsumings.Add(false);
        }

        public void AddGestureReceiver(int index, IZoomGestureReceiver receiver)
        {
            receivers.Insert(index, receiver);
            wasConsumings.Insert(index, false);
        }

        public void RemoveGestureReceiver(IZoomGestureReceiver receiver)
        {
            // IndexOf returns -1 for an unregistered receiver, and RemoveAt then throws
            // ArgumentOutOfRangeException; with duplicates, both calls act on the first
            // occurrence.
            int index = receivers.IndexOf(receiver);

            wasConsumings.RemoveAt(index);
            receivers.Remove(receiver);
        }

        public void OnZoom(ZoomEventData eventData)
        {
            // Every receiver is polled up front, so CanConsumeZoom runs on each one for every
            // event, even on receivers the loop later skips.
            List<bool> canConsumings = new List<bool>();

            foreach (IZoomGestureReceiver receiver in receivers)
            {
                canConsumings.Add(receiver.CanConsumeZoom(eventData));
            }

            GestureState state = GestureState.Start;

            bool foundConsumer = false;

            for (int i = 0; i < receivers.Count; i++)
            {
                IZoomGestureReceiver receiver = receivers[i];
                bool wasConsuming = wasConsumings[i];
                bool isConsuming = canConsumings[i];


                // An incoming Stop goes, unchanged, only to the first flagged receiver. After any
                // non-Stop event at most one flag is set, so the break skips no other holder.
                if (eventData.State == GestureState.Stop)
                {
                    if (wasConsuming)
                    {
                        receiver.OnZoom(eventData);
                        wasConsumings[i] = false;
                        break;
                    }
                }
                else
                {
                    // Once a consumer is found, later receivers get a Stop only if they held the
                    // gesture, which hands it over to the earlier receiver.
                    if (foundConsumer)
                    {
                        if (wasConsuming)
                        {
                            state = GestureState.Stop;
                            receiver.OnZoom(new ZoomEventData(EventSystem.current, state, eventData.ZoomFactor, eventData.FirstPoint, eventData.SecondPoint));
                            wasConsumings[i] = false;
                        }
                        continue;
                    }


                    // Example: receivers A then B, with B holding the gesture. If A can now
                    // consume, A gets Start and is flagged, and B then gets Stop from the branch
                    // above.
                    if (!wasConsuming && isConsuming)
                    {
                        state = GestureState.Start;
                        foundConsumer = true;
                        wasConsumings[i] = true;
                    }
                    else if (wasConsuming && isConsuming)
                    {
                        state = GestureState.Continue;
                        foundConsumer = true;
                        wasConsumings[i] = true;
                    }
                    else if (wasConsuming && !isConsuming)
                    {
                        state = GestureState.Stop;
                        wasConsumings[i] = false;
                    }
                    else if (!wasConsuming && !isConsuming)
                    {
                        continue;
                    }

                    // Forwarded events keep the incoming zoom factor and both points, but carry
                    // the state chosen here and EventSystem.current.
                    receiver.OnZoom(new ZoomEventData(EventSystem.current, state, eventData.ZoomFactor, eventData.FirstPoint, eventData.SecondPoint));
                }
            }
        }
    }
}
