// Stand-in for the Unity engine (UnityEngine.QualitySettings): plain state.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
    }
}
