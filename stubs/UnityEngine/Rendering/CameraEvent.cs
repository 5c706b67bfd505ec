// Stand-in for the Unity engine (UnityEngine.Rendering.CameraEvent): the events the project names, Unity's values.
namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        BeforeForwardOpaque = 10,
        AfterForwardOpaque = 11,
        BeforeForwardAlpha = 16,
        AfterForwardAlpha = 17,
        AfterEverything = 20
    }
}
