// Stand-in for the Unity engine (UnityEngine.Rendering.BuiltinRenderTextureType): Unity's values.
namespace UnityEngine.Rendering
{
    public enum BuiltinRenderTextureType
    {
        RenderTexture = -2,
        None = 0,
        CurrentActive = 1,
        CameraTarget = 2
    }
}
