// Stand-in for the Unity engine (UnityEngine.EventSystems.BaseEventData): data of an event sent through ExecuteEvents.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// With no event system, selectedObject reads null and ignores sets in this stub; Unity's
    /// BaseEventData throws instead.
    /// </summary>
    public class BaseEventData
    {
        private readonly EventSystem eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public bool used { get; private set; }

        public GameObject selectedObject
        {
            get { return eventSystem == null ? null : eventSystem.currentSelectedGameObject; }
            set
            {
                if (eventSystem != null)
                {
                    eventSystem.SetSelectedGameObject(value, this);
                }
            }
        }

        public void Use()
        {
            used = true;
        }

        public void Reset()
        {
            used = false;
        }
    }
}
