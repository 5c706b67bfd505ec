// Stand-in for the Unity engine (UnityEngine.Collider): headless; no physics runs; bounds is the world box of its
// shape (a point at the position for the base).
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Bounds bounds
        {
            get { return Renderer.TransformBounds(LocalBounds(), transform.localToWorldMatrix); }
        }

        internal virtual Bounds LocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
    }
}
