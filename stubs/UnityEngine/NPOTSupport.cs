// Stand-in for the Unity engine (UnityEngine.NPOTSupport), Unity's values.
namespace UnityEngine
{
    public enum NPOTSupport
    {
        None = 0,
        Restricted = 1,
        Full = 2
    }
}
