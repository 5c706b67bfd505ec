// Stand-in for the Unity engine (UnityEngine.Animation): legacy animation. Each frame after Update (the frame
// clock), every playing state advances by deltaTime times its speed, fires the clip's events it passes and
// samples its curves onto this object. At the clip's end: Loop wraps, PingPong turns, ClampForever holds the last
// value and keeps playing, Once (the default) applies the last value, stops and rewinds. Stop rewinds without
// sampling. Play starts a stopped state from its current time and stops the others; CrossFade plays at once.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animation : Behaviour, IEnumerable
    {
        [SerializeField] private AnimationClip m_Animation;
        [SerializeField] private AnimationClip[] m_Animations = new AnimationClip[0];
        [SerializeField] private bool m_PlayAutomatically = true;
        [SerializeField] private WrapMode m_WrapMode;

        private List<AnimationState> states;

        static Animation()
        {
            EngineHost.AfterUpdate += AdvanceAll;
        }

        #region Clips and states

        /// <summary>The default clip (Play() plays it).</summary>
        public AnimationClip clip
        {
            get { return m_Animation; }
            set { m_Animation = value; }
        }

        public bool playAutomatically
        {
            get { return m_PlayAutomatically; }
            set { m_PlayAutomatically = value; }
        }

        public WrapMode wrapMode
        {
            get { return m_WrapMode; }
            set { m_WrapMode = value; }
        }

        public AnimationState this[string name]
        {
            get { return States().Find(s => s.name == name); }
        }

        public IEnumerator GetEnumerator()
        {
            return States().ToArray().GetEnumerator();
        }

        public int GetClipCount()
        {
            return States().Count;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            States().Add(new AnimationState(clip, newName));
            List<AnimationClip> clips = new List<AnimationClip>(m_Animations);
            clips.Add(clip);
            m_Animations = clips.ToArray();
        }

        public void RemoveClip(string clipName)
        {
            AnimationState state = this[clipName];
            if (state != null)
            {
                states.Remove(state);
                List<AnimationClip> clips = new List<AnimationClip>(m_Animations);
                clips.Remove(state.clip);
                m_Animations = clips.ToArray();
            }
        }

        public void RemoveClip(AnimationClip clip)
        {
            foreach (AnimationState state in States().ToArray())
            {
                if (state.clip == clip)
                {
                    RemoveClip(state.name);
                }
            }
        }

        /// <summary>One state per clip, named after it, made on first use from the serialized clips.</summary>
        private List<AnimationState> States()
        {
            if (states == null)
            {
                states = new List<AnimationState>();
                List<AnimationClip> clips = new List<AnimationClip>(m_Animations);
                if (m_Animation != null && !clips.Contains(m_Animation))
                {
                    clips.Insert(0, m_Animation);
                }
                foreach (AnimationClip c in clips)
                {
                    if (c != null && this[c.name] == null)
                    {
                        states.Add(new AnimationState(c, c.name));
                    }
                }
            }
            return states;
        }

        #endregion

        #region Playing

        public bool isPlaying
        {
            get { return States().Exists(s => s.enabled); }
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = this[name];
            return state != null && state.enabled;
        }

        public bool Play()
        {
            return m_Animation != null && Play(m_Animation.name);
        }

        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!\nPlease attach an animation clip with the name '" + animation + "' to this animation.");
                return false;
            }
            // This stub stops every other playing state. Unity's default PlayMode.StopSameLayer
            // stops only the states in the same layer, and Unity also offers a PlayMode overload,
            // which this stub lacks.
            foreach (AnimationState other in states)
            {
                if (other != state && other.enabled)
                {
                    other.enabled = false;
                    other.time = 0f;
                }
            }
            if (!state.enabled)
            {
                state.enabled = true;
                state.justStarted = true;
            }
            return true;
        }

        /// <summary>
        /// This stub ignores fadeLength and switches at once through Play, so the old state stops
        /// dead. Unity's CrossFade instead blends the weights over fadeLength seconds while both
        /// states keep playing.
        /// </summary>
        public void CrossFade(string animation, float fadeLength = 0.3f)
        {
            Play(animation);
        }

        public void Stop()
        {
            foreach (AnimationState state in States())
            {
                state.enabled = false;
                state.time = 0f;
            }
        }

        public void Stop(string name)
        {
            AnimationState state = this[name];
            if (state != null)
            {
                state.enabled = false;
                state.time = 0f;
            }
        }

        internal override void EngineEnable()
        {
            if (m_PlayAutomatically && m_Animation != null)
            {
                Play();
            }
        }

        #endregion

        #region Frame clock

        private static void AdvanceAll()
        {
            foreach (Behaviour behaviour in EngineHost.behaviours.ToArray())
            {
                Animation animation = behaviour as Animation;
                if (animation != null && animation.isActiveAndEnabled)
                {
                    foreach (AnimationState state in animation.States().ToArray())
                    {
                        if (state.enabled)
                        {
                            animation.Advance(state, Time.deltaTime);
                        }
                    }
                }
            }
        }

        private void Advance(AnimationState state, float deltaTime)
        {
            AnimationClip stateClip = state.clip;
            float length = stateClip.length;
            float from = state.time;
            float to = from + deltaTime * state.speed;
            bool first = state.justStarted;
            state.justStarted = false;
            WrapMode mode = state.wrapMode != WrapMode.Default ? state.wrapMode : m_WrapMode != WrapMode.Default ? m_WrapMode : stateClip.wrapMode;
            bool forward = state.speed >= 0f;
            if (mode == WrapMode.Loop && length > 0f)
            {
                while (forward ? to >= length : to < 0f)
                {
                    stateClip.FireEvents(gameObject, from, forward ? length : 0f, first);
                    from = forward ? 0f : length;
                    to += forward ? -length : length;
                    first = true;
                }
                stateClip.FireEvents(gameObject, from, to, first);
                state.time = to;
                stateClip.SampleAnimation(gameObject, to);
            }
            else if (mode == WrapMode.PingPong && length > 0f)
            {
                stateClip.FireEvents(gameObject, PingPong(from, length), PingPong(to, length), first);
                state.time = to;
                stateClip.SampleAnimation(gameObject, PingPong(to, length));
            }
            else
            {
                bool ended = forward ? to >= length : to <= 0f;
                float end = forward ? length : 0f;
                float clamped = ended ? end : to;
                stateClip.FireEvents(gameObject, from, clamped, first);
                stateClip.SampleAnimation(gameObject, clamped);
                state.time = mode == WrapMode.ClampForever ? to : clamped;
                if (ended && mode != WrapMode.ClampForever && state.enabled)
                {
                    state.enabled = false;
                    state.time = 0f;
                }
            }
        }

        private static float PingPong(float t, float length)
        {
            t = Mathf.Repeat(t, length * 2f);
            return length - Mathf.Abs(t - length);
        }

        #endregion
    }
}
