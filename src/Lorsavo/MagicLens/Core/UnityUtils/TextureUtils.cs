using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    public static class TextureUtils
    {
        /// <summary>
        /// Destroys the sprite and the texture it was made from.
        /// </summary>
        public static void DestroySprite(Sprite sprite)
        {
            Object.Destroy(sprite.texture);
            Object.Destroy(sprite);
        }

        /// <summary>
        /// The offset of the sprite's area in its texture, in texture coordinates (0..1).
        /// </summary>
        public static Vector2 GetTextureOffset(Sprite sprite)
        {
            Rect area = sprite.textureRect;
            return new Vector2(area.x / sprite.texture.width, area.y / sprite.texture.height);
        }

        /// <summary>
        /// The size of the sprite's area in its texture, in texture coordinates (0..1).
        /// </summary>
        public static Vector2 GetTextureScale(Sprite sprite)
        {
            Rect area = sprite.textureRect;
            return new Vector2(area.width / sprite.texture.width, area.height / sprite.texture.height);
        }

        /// <summary>
        /// A new texture of the given width with this one's aspect ratio, its pixels sampled from this one.
        /// The caller owns (and destroys) the new texture.
        /// </summary>
        public static Texture2D ResizeTexture(this Texture2D source, int width)
        {
            int height = Mathf.Max(1, Mathf.RoundToInt((float)source.height * width / source.width));
            Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    result.SetPixel(x, y, source.GetPixel(x * source.width / width, y * source.height / height));
                }
            }
            result.Apply();
            return result;
        }
    }
}
