// Stand-in for the Unity engine (UnityEngine.AnimationState): the playing state of one clip in an Animation:
// time (normalized by the clip's length), speed (negative plays backwards), wrap mode, enabled while playing.
namespace UnityEngine
{
    public sealed class AnimationState
    {
        /// <summary>Set by Play: the first step also fires events at the start time.</summary>
        internal bool justStarted;

        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
        }

        public AnimationClip clip { get; internal set; }

        public string name { get; set; }

        public bool enabled { get; set; }

        public float speed { get; set; } = 1f;

        public float time { get; set; }

        public WrapMode wrapMode { get; set; }

        public float length
        {
            get { return clip.length; }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }
    }
}
