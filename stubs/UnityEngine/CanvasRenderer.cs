// Stand-in for the Unity engine (UnityEngine.CanvasRenderer): headless; keeps what a graphic would render with.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        public bool cull { get; set; }
    }
}
