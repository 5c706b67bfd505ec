// Stand-in for the Unity engine (UnityEngine.KeyCode): the keys the project reads, Unity's values.
namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        RightArrow = 275,
        LeftArrow = 276
    }
}
