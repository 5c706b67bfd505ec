// Stand-in for the Unity engine (UnityEngine.RenderTexture): headless; a blank texture of a size and format,
// created and released as plain state; RenderTexture.active is kept (reset by EngineHost.Reset).
namespace UnityEngine
{
    /// <summary>
    /// Create and Release only flip a flag, and Create always succeeds. GetTemporary builds a new
    /// texture on each call, where Unity hands out pooled ones. The readWrite argument is ignored.
    /// </summary>
    public class RenderTexture : Texture
    {
        private bool created;

        static RenderTexture()
        {
            EngineHost.Resetting += () => active = null;
        }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            widthValue = width;
            heightValue = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>Blank placeholder for the scene loader.</summary>
        private RenderTexture() : this(256, 256, 24)
        {
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public bool useMipMap { get; set; }

        public bool autoGenerateMips { get; set; } = true;

        public bool Create()
        {
            created = true;
            return true;
        }

        public void Release()
        {
            created = false;
        }

        public bool IsCreated()
        {
            return created;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            RenderTexture texture = new RenderTexture(width, height, depthBuffer, format);
            texture.Create();
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            temp.Release();
        }
    }
}
