// Stand-in for the Unity engine (UnityEngine.TouchPhase): the phase of a finger in a frame.
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }
}
