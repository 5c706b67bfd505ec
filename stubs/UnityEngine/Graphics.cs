// Stand-in for the Unity engine (UnityEngine.Graphics): headless; draws nothing, but leaves the render target
// where Unity would (Blit and SetRenderTarget make their target RenderTexture.active).
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            RenderTexture.active = dest;
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
            RenderTexture.active = dest;
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }

        public static void DrawTexture(Rect screenRect, Texture texture, Material mat = null)
        {
        }
    }
}
