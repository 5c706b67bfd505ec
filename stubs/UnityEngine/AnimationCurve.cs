// Stand-in for the Unity engine (UnityEngine.AnimationCurve): keys sorted by time, evaluated as Unity does with cubic
// Hermite segments built from the keys' tangents, clamped to the first and last key outside their range.
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        private Keyframe[] m_Curve;

        public AnimationCurve()
            : this(new Keyframe[0])
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Curve.Clone(); }
            set { m_Curve = value.OrderBy(key => key.time).ToArray(); }
        }

        /// <summary>
        /// Outside the first and last key's times this stub always clamps to their values; Unity's
        /// curve also has preWrapMode and postWrapMode (loop, ping-pong), which are absent here.
        /// </summary>
        public float Evaluate(float time)
        {
            int count = m_Curve.Length;
            if (count == 0)
            {
                return 0f;
            }
            if (time <= m_Curve[0].time)
            {
                return m_Curve[0].value;
            }
            if (time >= m_Curve[count - 1].time)
            {
                return m_Curve[count - 1].value;
            }
            int next = 1;
            while (m_Curve[next].time < time)
            {
                next++;
            }
            Keyframe a = m_Curve[next - 1];
            Keyframe b = m_Curve[next];
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
            {
                return a.value;
            }
            float dt = b.time - a.time;
            float t = (time - a.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                + (3f * t2 - 2f * t3) * b.value + (t3 - t2) * dt * b.inTangent;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }
    }
}
