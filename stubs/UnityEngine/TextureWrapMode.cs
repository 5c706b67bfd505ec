// Stand-in for the Unity engine (UnityEngine.TextureWrapMode): Unity's values.
namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }
}
