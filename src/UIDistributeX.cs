using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.MLC.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// distribution script for spreading out the Main menu Itmes
/// </summary>
[ExecuteInEditMode]
public class UIDistributeX : MonoBehaviour
{
	public float width;

    /// <summary>
    /// Calculates the child items size and changed the element min width
    /// </summary>
	void Update()
	{
		// Runs every frame, in edit mode too. The width is GuiHeight scaled by the aspect ratio,
		// which is about 1.78 for 1920x1080, and each of 4 children then gets a quarter of it.
		float aspect = (float) Screen.width / Screen.height;
		width = Constants.GuiHeight * aspect;

		float childWidth = width / transform.childCount;
		foreach (RectTransform child in transform)
		{
            LayoutElement layoutElement = child.GetComponent<LayoutElement>();
            if (null == layoutElement)
            {
                // A LayoutElement is added where it is missing so that every child gets the
                // minimum width.
                layoutElement = child.gameObject.AddComponent<LayoutElement>();
            }
             
            layoutElement.minWidth = childWidth;
		}
	}
}
