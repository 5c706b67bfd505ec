using Lorsavo.MagicLens.Core.BasicTypes;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    /// <summary>
    /// A RawImage for a texture made outside the engine (e.g. a video decoder's), which knows the size of the
    /// picture in it and can keep the picture's aspect ratio inside its rect.
    /// </summary>
    public class NativeRawImage : RawImage
    {
        private Dimension2i textureSize;
        private bool preserveAspect;

        public void SetTextureSize(Dimension2i textureSize, bool preserveAspect)
        {
            this.textureSize = textureSize;
            this.preserveAspect = preserveAspect;
            SetVerticesDirty();
        }
    }
}
