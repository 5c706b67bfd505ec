// Stand-in for the Unity engine (UnityEngine.BoxCollider): headless; a box given by center and size in local space.
namespace UnityEngine
{
    public sealed class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        internal override Bounds LocalBounds()
        {
            return new Bounds(m_Center, m_Size);
        }
    }
}
