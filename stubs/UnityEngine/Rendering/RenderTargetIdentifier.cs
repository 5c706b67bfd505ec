// Stand-in for the Unity engine (UnityEngine.Rendering.RenderTargetIdentifier): a built-in target or a texture.
namespace UnityEngine.Rendering
{
    /// <summary>
    /// Holds only a built-in type or a texture. Unity's constructors that take a shader property id
    /// or a name are absent.
    /// </summary>
    public struct RenderTargetIdentifier
    {
        private readonly BuiltinRenderTextureType type;
        private readonly Texture texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            this.type = type;
            texture = null;
        }

        public RenderTargetIdentifier(Texture tex)
        {
            type = BuiltinRenderTextureType.RenderTexture;
            texture = tex;
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            return new RenderTargetIdentifier(type);
        }

        public static implicit operator RenderTargetIdentifier(Texture tex)
        {
            return new RenderTargetIdentifier(tex);
        }
    }
}
