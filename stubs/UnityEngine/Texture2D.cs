// Stand-in for the Unity engine (UnityEngine.Texture2D): headless; pixels kept in memory (row 0 at the bottom, as
// Unity's), LoadImage decodes with StbImageSharp, EncodeToPNG/JPG encode with StbImageWriteSharp, ReadPixels
// copies from the active render texture or the screen, which are blank (opaque black).
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    /// <summary>
    /// Pixels live only in the managed array, so the Apply overloads do nothing.
    /// makeNoLongerReadable leaves the texture readable, where Unity would then refuse pixel reads.
    /// </summary>
    public sealed class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Allocate(width, height);
        }

        /// <summary>Blank placeholder for the scene loader.</summary>
        private Texture2D() : this(4, 4)
        {
        }

        public TextureFormat format { get; private set; }

        private void Allocate(int w, int h)
        {
            widthValue = w;
            heightValue = h;
            pixels = new Color32[w * h];
        }

        internal override Object CloneObject()
        {
            Texture2D copy = (Texture2D)base.CloneObject();
            copy.pixels = (Color32[])pixels.Clone();
            return copy;
        }

        #region Pixels

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates always clamp to the edge, where Unity clamps or repeats
            // them according to the texture's wrap mode.
            x = Math.Clamp(x, 0, width - 1);
            y = Math.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        public Color[] GetPixels()
        {
            return Array.ConvertAll(pixels, c => (Color)c);
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels32(Array.ConvertAll(colors, c => (Color32)c));
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>Copies a rectangle of the active render texture (or the screen) to (destX, destY); the source
        /// is blank, so the pixels there become opaque black.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            int w = Math.Min((int)source.width, width - destX);
            int h = Math.Min((int)source.height, height - destY);
            for (int y = Math.Max(0, destY); y < destY + h; y++)
            {
                for (int x = Math.Max(0, destX); x < destX + w; x++)
                {
                    pixels[y * width + x] = new Color32(0, 0, 0, 255);
                }
            }
        }

        #endregion

        #region Image files

        /// <summary>Decodes a PNG or JPG (or any format stb_image reads) into this texture, resizing it; false if
        /// the data is not an image.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                // The texture is left as it was, where Unity replaces it with a small red
                // question-mark image when the data fails to load.
                return false;
            }
            format = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha || image.SourceComp == StbImageSharp.ColorComponents.GreyAlpha
                ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            Allocate(image.Width, image.Height);
            for (int y = 0; y < height; y++)
            {
                int row = (height - 1 - y) * width * 4;
                for (int x = 0; x < width; x++)
                {
                    int i = row + x * 4;
                    pixels[y * width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            MemoryStream stream = new MemoryStream();
            new ImageWriter().WritePng(TopDownBytes(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public byte[] EncodeToJPG()
        {
            return EncodeToJPG(75);
        }

        public byte[] EncodeToJPG(int quality)
        {
            MemoryStream stream = new MemoryStream();
            new ImageWriter().WriteJpg(TopDownBytes(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
            return stream.ToArray();
        }

        private byte[] TopDownBytes()
        {
            byte[] data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                int row = (height - 1 - y) * width * 4;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    int i = row + x * 4;
                    data[i] = c.r;
                    data[i + 1] = c.g;
                    data[i + 2] = c.b;
                    data[i + 3] = c.a;
                }
            }
            return data;
        }

        #endregion
    }
}
