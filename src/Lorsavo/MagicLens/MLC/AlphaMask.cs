/*
 * Extends RectMask2D so that the MaskableGraphics on this object and its children are also masked
 * by a sprite's alpha. Awake clones the assigned material, caches shader property IDs and the
 * parent CanvasScaler, then runs PerformClipping. Each PerformClipping call recomputes the
 * sprite's atlas scale and offset and the nine-slice border layout against the canvas rect. It
 * then writes them, with the clip rect and mask texture, into the material the children share, and
 * only then runs the base clipping. OnEnable and OnDisable switch a shader keyword on that
 * material to turn the alpha mask on or off.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// A 2D rectangular mask that will clip and hide orderd widgets using a sprite's alpha
    /// </summary>
    [DisallowMultipleComponent]
    public class AlphaMask : RectMask2D, IClipper
    {
        [SerializeField]
        private Sprite sprite;

        [SerializeField]
        private Material material;

        /// <summary>
        /// Per-instance clone made in Awake during play mode; it is assigned to every child graphic
        /// and destroyed in OnDestroy.
        /// </summary>
        private Material materialCopy;

        private static readonly string ENABLE_ALPHA_MASK = "ICS_ENABLE_ALPHA_MASK";

        private Texture2D maskTexture;

        private Vector4 clippingRect;

        private Vector4 textureScaleAndOffset;

        /// <summary>
        /// Rows 0 and 1 hold the x and y breakpoints in canvas units, and rows 2 and 3 the matching
        /// UV breakpoints, as filled by CalculateBorders.
        /// </summary>
        private Matrix4x4 borderParameters;

        private CanvasScaler canvasScaler;

        private List<MaskableGraphic> clippingChilds = new List<MaskableGraphic>();

        /// <summary>
        /// The shader property IDs stay -1 until Awake resolves them.
        /// </summary>
        private int maskTextureId = -1;

        private int maskTextureSTId = -1;

        private int clippingRectId = -1;

        private int borderParametersId = -1;

        private Material MaterialInternal
        {
            get { return materialCopy; }
        }

        /// <summary>
        /// Sprite which etges will be used as a mask
        /// </summary>
        public Sprite Sprite
        {
            get { return sprite; }

            set
            {
                sprite = value;
                // Setting the sprite refreshes only the atlas scale and offset; the borders and
                // child materials are updated on the next PerformClipping.
                CalculateOffsetAndScaling();
            }
        }

        private void CalculateOffsetAndScaling()
        {

            if (sprite == null)
                return;

            maskTexture = sprite.texture;
            textureScaleAndOffset = new Vector4(1, 1, 0, 0);

            // For a packed sprite the scale and offset map 0..1 mask UVs into its sub-rectangle; a
            // 64x32 rect at (128, 0) in a 512x512 texture gives scale (0.125, 0.0625) and offset
            // (0.25, 0).
            if (sprite.packed)
            {
                float tw = 1.0f / maskTexture.width;
                float th = 1.0f / maskTexture.height;

                Rect r = sprite.textureRect;
                textureScaleAndOffset = new Vector4(tw * r.size.x, th * r.size.y, tw * r.min.x, th * r.min.y);
            }
        }

        private void CalculateBorders()
        {

            if (sprite == null)
                return;

            var spriteSize = sprite.rect.size;
            var pivot = sprite.pivot;
            var border = sprite.border;
            var canvasRect = this.canvasRect;
            var size = canvasRect.size;
            var borderInUV = sprite.border;
            var uvSizeInverse = 1 / spriteSize.x;
            var uvSizeInverseY = 1 / spriteSize.y;

            // Border pixels become fractions of the sprite size; a 10 px left border on a 40 px
            // wide sprite gives 0.25.
            borderInUV.x *= uvSizeInverse;
            borderInUV.y *= uvSizeInverseY;
            borderInUV.z *= uvSizeInverse;
            borderInUV.w *= uvSizeInverseY;

            clippingRect = new Vector4(canvasRect.min.x, canvasRect.min.y, canvasRect.max.x, canvasRect.max.y);

            // Factor that converts border pixels into canvas units; a 40x40 sprite at 100 pixels
            // per unit with a reference of 100 gives 0.4, so a 10 px border spans 4 units.
            var borderWidth = spriteSize / sprite.pixelsPerUnit;
            if (canvasScaler != null)
            {
                var renderPixelsPerUnit = canvasScaler.referencePixelsPerUnit;
                borderWidth *= renderPixelsPerUnit / sprite.pixelsPerUnit;
            }

            // If the two borders would not fit across the rect, this axis is not sliced: positions
            // run from 0 to the full width and UVs from 0 to 1.
            if (size.x <= (border.x + border.z) * borderWidth.x)
            {
                borderParameters.SetRow(0, new Vector4(0, 0, size.x, size.x));
                borderParameters.SetRow(2, new Vector4(0, 0, 1, 1));
            }
            else
            {
                // Otherwise the x breakpoints are 0, the end of the left border, the start of the
                // right border and the full width, paired with UVs 0, the left fraction, 1 minus
                // the right fraction, and 1.
                borderParameters.SetRow(0, new Vector4(0, border.x * borderWidth.x, size.x - border.z * borderWidth.x, size.x));
                borderParameters.SetRow(2, new Vector4(0, borderInUV.x, 1 - borderInUV.z, 1));
            }

            // The same rule applies to the y axis, using the bottom (y) and top (w) borders.
            if (size.y <= (border.y + border.w) * borderWidth.y)
            {
                borderParameters.SetRow(1, new Vector4(0, 0, size.y, size.y));
                borderParameters.SetRow(3, new Vector4(0, 0, 1, 1));
            }
            else
            {
                borderParameters.SetRow(1, new Vector4(0, border.y * borderWidth.y, size.y - border.w * borderWidth.y, size.y));
                borderParameters.SetRow(3, new Vector4(0, borderInUV.y, 1 - borderInUV.w, 1));
            }
        }

        private void UpdateChildren()
        {
            if (sprite == null)
                return;

            GetComponentsInChildren(true, clippingChilds);

            int childCount = clippingChilds.Count;

            Material material = MaterialInternal;

            for (int i = 0; i < childCount; ++i)
            {
                MaskableGraphic graphic = clippingChilds[i];

                // Without a clone, the first graphic's own material is taken and assigned to every
                // later graphic, so all children share one material; with a clone, every graphic
                // gets the clone.
                if (material == null)
                {
                    material = graphic.material;
                }
                else
                {
                    graphic.material = material;
                }

                // Each pass writes the same values, because every pass works on the same material.
                material.SetVector(maskTextureSTId, textureScaleAndOffset);
                material.SetVector(clippingRectId, clippingRect);
                material.SetTexture(maskTextureId, maskTexture);
                material.SetMatrix(borderParametersId, borderParameters);
            }
        }

        private void EnableAlphaMask(bool enabled)
        {
            GetComponentsInChildren(true, clippingChilds);

            int childCount = clippingChilds.Count;

            Material material = MaterialInternal;

            for (int i = 0; i < childCount; ++i)
            {
                MaskableGraphic graphic = clippingChilds[i];

                if (material == null)
                {
                    material = graphic.material;
                }
                else
                {
                    graphic.material = material;
                }

                // The keyword switches the shader's alpha-mask path on or off for all graphics
                // that share the material.
                if (enabled)
                    material.EnableKeyword(ENABLE_ALPHA_MASK);
                else
                    material.DisableKeyword(ENABLE_ALPHA_MASK);
            }
        }

        protected override void OnDestroy()
        {
            if (materialCopy != null)
                Destroy(materialCopy);
        }

        protected override void Awake()
        {
            base.Awake();
            // The copy is made only in play mode, so in the editor MaterialInternal stays null and
            // the graphics' own materials are used.
            if (Application.isPlaying && materialCopy == null)
            {
                if (material != null)
                    materialCopy = new Material(material);

            }

            maskTextureId = Shader.PropertyToID("_AplhaMaskTex");
            maskTextureSTId = Shader.PropertyToID("_AplhaMaskTex_ST");
            clippingRectId = Shader.PropertyToID("_ClipRectMask");
            borderParametersId = Shader.PropertyToID("_MaskBorderParameters");
            canvasScaler = GetComponentInParent<CanvasScaler>();
            PerformClipping();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EnableAlphaMask(true);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EnableAlphaMask(false);
        }

        public override void PerformClipping()
        {
            CalculateOffsetAndScaling();
            CalculateBorders();
            UpdateChildren();
            // The base clipping runs only after the material values are up to date.
            base.PerformClipping();
        }

    }
}
