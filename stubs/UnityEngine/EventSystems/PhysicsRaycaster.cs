// Stand-in for the Unity engine (UnityEngine.EventSystems.PhysicsRaycaster): the raycaster of a camera for 3D
// objects; keeps its layer mask.
namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(Camera))]
    public class PhysicsRaycaster : BaseRaycaster
    {
        [SerializeField] protected LayerMask m_EventMask = -1;

        public override Camera eventCamera
        {
            get { return GetComponent<Camera>() ?? Camera.main; }
        }

        public LayerMask eventMask
        {
            get { return m_EventMask; }
            set { m_EventMask = value; }
        }
    }
}
