// Stand-in for the Unity engine (UnityEngine.Networking.DownloadHandlerBuffer): keeps the body in memory.
namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
