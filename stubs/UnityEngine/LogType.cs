// Stand-in for the Unity engine (UnityEngine.LogType): the kind of a message given to Application.logMessageReceived.
namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }
}
