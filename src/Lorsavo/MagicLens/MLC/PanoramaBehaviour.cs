/*
 * Scales a panorama cylinder so its mesh has unit radius and height, stretches the texture when
 * the image covers less than a full turn, and reports the resulting size, facing and viewable
 * horizontal range through IPanorama. UpdateCylinder runs on Awake and again on inspector edits
 * during play.
 */
namespace Lorsavo.MagicLens.MLC
{
	using UnityEngine;

	public class PanoramaBehaviour : MonoBehaviour, IPanorama
	{
		[SerializeField]
		private Renderer cylinderRenderer;

		[SerializeField]
		private Vector2 orginalPanoramResolution = new Vector2(1024, 256);

		[SerializeField]
		private Texture2D texture;

		[SerializeField]
		private bool isThreeSixty;

		private float localHeight = 0.0f;
		private float localRadius = 0.0f;
		private Vector2 horizontalRange;

		private Material material;
		/// <summary>
		/// Caches the renderer's material on first use, so Unity's per-renderer copy is fetched
		/// only once.
		/// </summary>
		private Material Material
		{
			get
			{
				if (material == null)
				{
					material = cylinderRenderer.material;
				}

				return material;
			}
		}

		public float Height
		{
			get { return cylinderRenderer.transform.lossyScale.y * localHeight; }
		}

		public float Radius
		{
			get { return cylinderRenderer.transform.lossyScale.x * localRadius; }
		}

		public float Rotation
		{
			get { return transform.eulerAngles.y; }
		}

		public Vector2 HorizontalRange
		{
			get { return horizontalRange; }
		}

		public void OnValidate()
		{
			if (Application.isPlaying)
			{
				if (cylinderRenderer.sharedMaterial != null)
				{
					UpdateCylinder();
				}
			}
		}

		public void Awake()
		{
			UpdateCylinder();
		}

		private void UpdateCylinder()
		{
			float twoPi = 2 * Mathf.PI;
			float fYScale = 1.0f;
			float panoAspectRatio = orginalPanoramResolution.x / orginalPanoramResolution.y;
			horizontalRange = new Vector2(-360, 360);
			// An aspect ratio of at least 2π, or a forced 360 image, wraps the full circle;
			// 8192x1024 gives 8, so fYScale = 6.283 / 8 ≈ 0.785 keeps the image's proportions.
			if (isThreeSixty || panoAspectRatio >= twoPi)
			{
				fYScale = twoPi / panoAspectRatio;
			}
			else
			{
				//if panorama shorter than cylinder extend it
				if (Material == null)
				{
					return;
				}

				var textureScale = Material.mainTextureScale;
				var textureOffset = Material.mainTextureOffset;
				// With the default 1024x256 the aspect is 4, so scale.x ≈ 1.571 and offset.x ≈
				// -0.285, which centres the image; the range becomes ±2 radians ≈ ±114.6 degrees.
				textureScale.x = twoPi / panoAspectRatio;
				textureOffset.x = -0.5f * textureScale.x + 0.5f;
				Material.mainTextureScale = textureScale;
				Material.mainTextureOffset = textureOffset;

				horizontalRange = new Vector2(-panoAspectRatio, panoAspectRatio) * 0.5f * Mathf.Rad2Deg;
			}

			if (Material != null && texture != null)
			{
				Material.mainTexture = texture;
			}

			var meshFilter = cylinderRenderer.GetComponent<MeshFilter>();
			Bounds b = meshFilter.sharedMesh.bounds;
			localHeight = b.size.y;
			localRadius = b.extents.x;
			var scaleHorizontal = 1.0f / localRadius;
			var scaleVertical = 1.0f / localHeight;
			cylinderRenderer.transform.localScale = new Vector3(scaleHorizontal, scaleVertical * fYScale, scaleHorizontal);
		}
	}
}
