/*
 * Runs a list of callbacks at set times after the component is enabled, using a legacy Animation
 * on the same GameObject. Add queues a time and an Action. OnEnable rebuilds the clip with one
 * animation event per entry, each carrying its list index, and plays it. The animation then calls
 * ExecuteEvent with that index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public class EventSequenceImpl : MonoBehaviour
    {
        private Animation sequenceAnim;
        private AnimationClip sequenceClip;
        private const string sequenceClipName = "sequence";

        private class SeqEvent
        {
            public SeqEvent(float secondsFromStart, Action functionToCall)
            {
                SecondsFromStart = secondsFromStart;
                FunctionToCall = functionToCall;
            }

            public float SecondsFromStart { get; set; }
            public Action FunctionToCall { get; set; }
        }

        private List<SeqEvent> events = new List<SeqEvent>();

        public void Add(float secondsFromStart, Action functionToCall)
        {
            SeqEvent evt = new SeqEvent(secondsFromStart, functionToCall);
            events.Add(evt);
        }

        public void Clear()
        {
            events.Clear();

            if (sequenceAnim != null)
            {
                sequenceAnim.Stop();

                if (sequenceAnim.GetClipCount() > 0)
                    sequenceAnim.RemoveClip(sequenceClipName);
            }
        }

        void Awake()
        {
            // Needs an Animation on this GameObject; playAutomatically is turned off so nothing
            // plays before OnEnable builds the clip.
            sequenceAnim = GetComponent<Animation>();
            sequenceAnim.playAutomatically = false;
        }

        void OnEnable()
        {
            RecreateSequenceAnim();
            sequenceAnim.CrossFade(sequenceClipName, 0);
        }

        void OnDisable()
        {
        }

        void RecreateSequenceAnim()
        {
            // The previous clip is removed so the rebuilt one can be added under the same name.
            if (sequenceAnim.GetClipCount() > 0)
                sequenceAnim.RemoveClip(sequenceClipName);

            sequenceClip = new AnimationClip();
            sequenceClip.legacy = true;

            float maxTime = 0.0f;

            for (int i = 0; i < events.Count; i++)
            {
                var evt = events[i];
                if (maxTime < evt.SecondsFromStart)
                    maxTime = evt.SecondsFromStart;

                var aev = new AnimationEvent();

                aev.intParameter = i;
                aev.time = evt.SecondsFromStart;
                aev.functionName = "ExecuteEvent";

                sequenceClip.AddEvent(aev);
            }

            // The curve only sets the clip length to the latest event time and holds the object's
            // local x at 0 during playback.
            sequenceClip.SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0, 0, maxTime, 0));
            sequenceAnim.AddClip(sequenceClip, sequenceClipName);
        }

        /// <summary>
        /// The animation event calls this; eventNum is the entry's index in events at the time the
        /// clip was built.
        /// </summary>
        public void ExecuteEvent(int eventNum)
        {
            events[eventNum].FunctionToCall();
        }
    }
}
