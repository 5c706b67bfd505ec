// Stand-in for the Unity engine (UnityEngine.EventSystems.BaseRaycaster): base of the raycasters. Headless: what a
// touch hits is the object the host names (EventSystem.RaycastAll), so raycasters only mark what can be hit.
namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
    }
}
