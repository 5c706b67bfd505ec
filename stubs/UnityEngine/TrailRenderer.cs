// Stand-in for the Unity engine (UnityEngine.TrailRenderer): headless; draws no trail.
namespace UnityEngine
{
    public sealed class TrailRenderer : Renderer
    {
    }
}
