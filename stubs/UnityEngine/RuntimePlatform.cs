// Stand-in for the Unity engine (UnityEngine.RuntimePlatform): the platforms the project tells apart, Unity's values.
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11
    }
}
