/*
 * Fires time-keyed events by building a legacy animation clip whose animation events call back
 * into this component. Callers get an EventWrapper for a time through the indexer and subscribe to
 * its event. Awake creates a child object holding an Animation and a private delegator. OnEnable
 * bakes one animation event per wrapper into a clip and plays it, and the delegator forwards each
 * animation event by index to the wrapper list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Lorsavo.MagicLens.MLC
{
    public class EventSequence : MonoBehaviour
    {
        public class EventSequenceEventArgs : EventArgs
        {
            public float Time { get; set; }
        }

        public class EventWrapper
        {
            internal EventWrapper(float secondsFromStart)
            {
                // The args object is created once and reused for every raise; its Time also serves
                // as the wrapper's lookup key.
                cachedEventArgs = new EventSequenceEventArgs { Time = secondsFromStart };
            }

            private EventSequenceEventArgs cachedEventArgs;

            internal float SecondsFromStart { get { return cachedEventArgs.Time; } }

            internal void OnHandleActionTimeReached()
            {
                var h = ActionTimeReachedEvent;
                if (h != null)
                {
                    h(this, cachedEventArgs);
                }
            }

            public event EventHandler<EventSequenceEventArgs> ActionTimeReachedEvent;
        }

        private static readonly string SEQUENCE_CLIP_NAME = "sequence";

        private List<EventWrapper> eventWrappers = new List<EventWrapper>();

        private Animation sequenceAnim;
        private AnimationClip sequenceClip;

        public EventWrapper this[float secondsFromStart]
        {
            get
            {
                // Times match within float.Epsilon, so in practice only equal times match. An
                // unknown time adds a new wrapper, giving one wrapper per distinct time.
                var index = eventWrappers.FindIndex(w => Mathf.Abs(w.SecondsFromStart - secondsFromStart) < float.Epsilon);

                EventWrapper wrapper = null;

                if (index >= 0)
                {
                    wrapper = eventWrappers[index];
                }
                else
                {
                    wrapper = new EventWrapper(secondsFromStart);
                    eventWrappers.Add(wrapper);
                }

                return wrapper;
            }
        }

        /// <summary>
        /// Stops playback and drops every wrapper; the clip already built keeps its events until
        /// the next OnEnable rebuilds it.
        /// </summary>
        public void Clear()
        {
            if (sequenceAnim != null)
                sequenceAnim.Stop();

            eventWrappers.Clear();
        }

        private void Awake()
        {
            // Animation events are sent to components on the GameObject that holds the Animation,
            // so the delegator sits on the same child object.
            var go = new GameObject("EventSequenceImpl", typeof(AnimationEventDelegator), typeof(Animation));
            go.transform.parent = gameObject.transform;
            var delegator = go.GetComponent<AnimationEventDelegator>();
            delegator.EventSequence = this;

            sequenceAnim = go.GetComponent<Animation>();
            sequenceAnim.playAutomatically = false;
        }

        private void OnEnable()
        {
            // The clip is built only here, so wrappers added after enabling fire only once the
            // component is disabled and enabled again.
            RecreateSequenceAnim();
            sequenceAnim.CrossFade(SEQUENCE_CLIP_NAME, 0);
        }

        // OnEnable is executed AFTER all awakes - do all clip work here
        private void RecreateSequenceAnim()
        {
            if (sequenceAnim.GetClipCount() > 0)
                sequenceAnim.RemoveClip(SEQUENCE_CLIP_NAME);

            sequenceClip = new AnimationClip();
            sequenceClip.legacy = true;


            float maxTime = 0;

            for (int i = 0; i < eventWrappers.Count; i++)
            {
                var w = eventWrappers[i];

                var aev = new AnimationEvent();

                maxTime = Mathf.Max(maxTime, w.SecondsFromStart);

                // The intParameter is the wrapper's index in the list, which ExecuteEvent uses to
                // find it.
                aev.intParameter = i;
                aev.time = w.SecondsFromStart;
                aev.functionName = "ExecuteEvent";

                sequenceClip.AddEvent(aev);
            }

            // A flat curve from 0 to the latest event time sets the clip length, so events at 1 s
            // and 4 s give a 4 s clip; the curve holds the child's local x at 0.
            sequenceClip.SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0, 0, maxTime, 0));
            sequenceAnim.AddClip(sequenceClip, SEQUENCE_CLIP_NAME);
        }

        private class AnimationEventDelegator : MonoBehaviour
        {
            public EventSequence EventSequence { get; set; }

            public void ExecuteEvent(int eventNum)
            {
                this.EventSequence.eventWrappers[eventNum].OnHandleActionTimeReached();
            }
        }
    }
}
