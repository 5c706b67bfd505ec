// Stand-in for the Unity engine (UnityEngine.EventSystems.RaycastResult): what a pointer hit.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// isValid checks only the object here; Unity's also requires a module.
    /// </summary>
    public struct RaycastResult
    {
        public BaseRaycaster module;
        public float distance;
        public int index;
        public int depth;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector2 screenPosition;
        private GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return m_GameObject; }
            set { m_GameObject = value; }
        }

        public bool isValid
        {
            get { return m_GameObject != null; }
        }

        public void Clear()
        {
            this = default(RaycastResult);
        }

        public override string ToString()
        {
            return "Name: " + (m_GameObject == null ? "" : m_GameObject.name) + "\nscreenPosition: " + screenPosition;
        }
    }
}
