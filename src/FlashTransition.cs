/*
 * Covers the assigned canvas with a white image for the length of a transition and fades it from
 * opaque to clear. TransitionStart builds the image, UpdateTransition sets its alpha, and
 * TransitionEnd destroys it, so the image exists only between start and end.
 */
using System.Collections;
using Lorsavo.MagicLens.Core.MLLayerStack;
using UnityEngine;
using UnityEngine.UI;

public class FlashTransition : BaseMonoBehaviourTransition, IMLLayerTransition
{
	#region Fields

	[SerializeField]
	private Camera flashCamera;

	private Image image;

	[SerializeField]
	private Canvas canvas;

	#endregion

	#region Implement BaseTransition methods

	public override void UpdateTransition(float normalizedTime, bool isFadingIn)
	{
		if (canvas != null && image != null)
		{
			// Alpha is 1 minus normalized time in either direction, so t = 0.25 gives 0.75 and t =
			// 1 gives a fully clear image.
			image.color = new Color(1, 1, 1, 1-normalizedTime);
		}
	}

	public override void TransitionStart(bool isFadingIn)
	{
		base.TransitionStart(isFadingIn);

		GameObject imageObject = new GameObject("FlashImage");
		imageObject.transform.SetParent(canvas.gameObject.transform, false);

		imageObject.layer = gameObject.layer;
		image = imageObject.AddComponent<Image>();
		image.rectTransform.anchorMin = Vector2.zero;
		image.rectTransform.anchorMax = Vector2.one;
		image.rectTransform.anchoredPosition = Vector2.zero;
		image.rectTransform.sizeDelta = Vector2.zero;
	}

	public override void TransitionEnd(bool isFadingIn)
	{
		base.TransitionEnd(isFadingIn);

		if (image != null)
		{
			Destroy(image.gameObject);
		}
	}

	#endregion

	#region Private methods

	IEnumerator DestroyCanvas()
	{
		yield return new WaitForEndOfFrame();

		Destroy(canvas.gameObject);
	}

	#endregion
}
