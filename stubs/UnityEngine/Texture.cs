// Stand-in for the Unity engine (UnityEngine.Texture): headless base of textures; size and sampling settings
// are plain state, nothing is uploaded to a graphics device.
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int widthValue;
        internal int heightValue;

        protected Texture()
        {
        }

        public virtual int width
        {
            get { return widthValue; }
            // Stores it, where Unity's base setter throws.
            set { widthValue = value; }
        }

        public virtual int height
        {
            get { return heightValue; }
            set { heightValue = value; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        public int anisoLevel { get; set; } = 1;
    }
}
