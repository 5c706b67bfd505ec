// Stand-in for the Unity engine (UnityEngine.Mesh): headless; no geometry is kept, only the bounds it is given
// (a blank placeholder from the scene loader is a unit box around its origin).
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }
}
