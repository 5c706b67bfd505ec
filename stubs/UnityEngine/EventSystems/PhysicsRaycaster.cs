// Stand-in for the Unity engine (UnityEngine.EventSystems.PhysicsRaycaster): the raycaster of a camera for 3D
// objects; keeps its layer mask.
namespace UnityEngine.EventSystems
{
    public class PhysicsRaycaster : BaseRaycaster
    {
        [SerializeField] protected LayerMask m_EventMask = -1;

        public LayerMask eventMask
        {
            get { return m_EventMask; }
            set { m_EventMask = value; }
        }
    }
}
