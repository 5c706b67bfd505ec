/*
 * Holds the scene parts of one tree node (icon, image, thumbnail, label, connection line, trail
 * and tap handler) and fills them from a graph node. SetNode places the icon, sets the label text
 * and localization id, and collapses the line and trail onto the parent point. It also computes
 * where the line should end and loads the thumbnail sprite asynchronously. TreeLevelAnimation
 * later reads LineEndPosition, LineWidth and the transforms to animate the node in.
 */
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Experience.Localization;
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Core.IoC;
using UnityEngine;
using Lorsavo.MagicLens.Core.UnityUtils;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class TreeNodeBehaviour : MonoBehaviourWithLogger
    {
        /// <summary>
        /// Assigned in the inspector; the public accessors below return them as they are.
        /// </summary>
        [SerializeField]
        private Transform iconTransform;
        [SerializeField]
        private Transform imageTransform;
        [SerializeField]
        private Transform thumbnailTransform;
        [SerializeField]
        private TextMesh textMesh;
        [SerializeField]
        private TextMeshLocalization textLocalization;
        [SerializeField]
        private LineRenderer lineRenderer;
        [SerializeField]
        private TrailRenderer trailRenderer;
        [SerializeField]
        private TapBehaviour tapBehaviour;

        /// <summary>
        /// Captured in Awake, before any animation rescales the image, and used by SetNode to size
        /// the gap at the line end.
        /// </summary>
        private Vector3 initialIconScale;
        private Material imageMaterialInternal;
        private Material thumbnailMaterialInternal;
        private IRepository repositoryInternal;

        public Node GraphNode { get; set; }

        public Transform IconTransform => iconTransform;
        public Transform ImageTransform => imageTransform;
        public Transform ThumbnailTransform => thumbnailTransform;

        public TextMesh TextMesh => textMesh;
        public LineRenderer LineRenderer => lineRenderer;
        public TrailRenderer TrailRenderer => trailRenderer;
        public TapBehaviour TapBehaviour => tapBehaviour;

        public Vector3 LineEndPosition { get; internal set; }
        public float LineWidth { get; internal set; }

        /// <summary>
        /// Unity's Renderer.material gives this renderer its own material instance, so it is cached
        /// on first use and destroyed in OnDestroy.
        /// </summary>
        public Material ThumbnailMaterial
        {
            get
            {
                if (thumbnailMaterialInternal == null)
                {
                    thumbnailMaterialInternal = thumbnailTransform.GetComponent<Renderer>().material;
                }

                return thumbnailMaterialInternal;
            }
        }

        public Material ImageMaterial
        {
            get
            {
                if (imageMaterialInternal == null)
                {
                    imageMaterialInternal = ImageTransform.GetComponent<Renderer>().material;
                }

                return imageMaterialInternal;
            }
        }

        /// <summary>
        /// Resolved from the IoC container on first use and reused afterwards.
        /// </summary>
        private IRepository Repository
        {
            get
            {
                if (repositoryInternal == null)
                {
                    repositoryInternal = IoCContainer.Instance.Resolve<IRepository>();
                }

                return repositoryInternal;
            }
        }

        public void SetNode(Node node, Vector3 parentPosition, Vector3 nodePosition)
        {
            this.GraphNode = node;

            this.iconTransform.localPosition = nodePosition;

            textMesh.text = node.Label;
            textLocalization.SetTextId(node.Label);

            // Both line points start at the parent, so the line has zero length until AnimateLines
            // moves point 1.
            lineRenderer.SetPosition(0, parentPosition);
            lineRenderer.SetPosition(1, parentPosition);
            trailRenderer.transform.localPosition = parentPosition;

            // Pulls the line end back from the icon centre toward the parent by 0.48 of the
            // image's initial x scale. Example: parent (0,0,0), icon (0,−2,0) and scale x 1 give
            // direction (0,−1,0) and end (0,−1.52,0). If the icon sits on the parent point, the
            // direction is zero and the end is the icon centre.
            var direction = (iconTransform.localPosition - parentPosition).normalized;
            LineEndPosition = iconTransform.localPosition - direction * initialIconScale.x * 0.48f;

            // A null or empty thumbnail hides the thumbnail object. Otherwise the object is shown
            // at once and its texture is filled in when the sprite load resolves.
            if (string.IsNullOrEmpty(node.Thumbnail))
            {
                thumbnailTransform.gameObject.SetActive(false);
            }
            else
            {
                thumbnailTransform.gameObject.SetActive(true);
                Repository.LoadSprite(node.Thumbnail, false, true)
                    .OnResolved(sprite =>
                    {
                        ThumbnailMaterial.mainTexture = sprite.texture;
                        // Offset and scale select the sprite's region within its texture.
                        ThumbnailMaterial.mainTextureOffset = TextureUtils.GetTextureOffset(sprite);
                        ThumbnailMaterial.mainTextureScale = TextureUtils.GetTextureScale(sprite);
                    });
            }
        }

        public void EnableLine(bool isEnable)
        {
            LineRenderer.gameObject.SetActive(isEnable);
            TrailRenderer.gameObject.SetActive(isEnable);
        }

        public void SetLineWidth(float lineWidth)
        {
            // Stored so AnimateLines can grow the width toward it.
            this.LineWidth = lineWidth;
            this.lineRenderer.SetWidth(lineWidth, lineWidth);
        }

        private void Awake()
        {
            initialIconScale = imageTransform.localScale;
        }

        private void OnDestroy()
        {
            // Unity's object truth test is false for null and for destroyed objects, so only
            // materials that were actually created get destroyed.
            if (thumbnailMaterialInternal)
            {
                Destroy(thumbnailMaterialInternal);
            }

            if (imageMaterialInternal)
            {
                Destroy(imageMaterialInternal);
            }
        }
    }
}
