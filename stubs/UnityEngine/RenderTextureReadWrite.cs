// Stand-in for the Unity engine (UnityEngine.RenderTextureReadWrite): Unity's values.
namespace UnityEngine
{
    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
        sRGB = 2
    }
}
