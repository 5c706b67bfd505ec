// Stand-in for the Unity engine (UnityEngine.AudioListener): headless; nothing is heard.
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
    }
}
