// Stand-in for the Unity engine (UnityEngine.MeshRenderer): headless; a Renderer of the MeshFilter's mesh.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
