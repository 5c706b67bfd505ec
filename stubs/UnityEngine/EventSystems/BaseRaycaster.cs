// Stand-in for the Unity engine (UnityEngine.EventSystems.BaseRaycaster): base of the raycasters. Headless: what a
// touch hits is the object the host names (EventSystem.RaycastAll); a raycaster gives the hit its event camera.
namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }
    }
}
