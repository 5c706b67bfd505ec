/*
 * Sizes a text label's background to fit its text. SetText stores the text and calls
 * UpdateBackground, which shrinks multi-line text and stretches the background body to the text
 * width plus both margins. The end piece is moved to the body's far edge so the two parts stay
 * joined.
 */
using Lorsavo.MagicLens.Core.Utils.Extensions;
using UnityEngine;

public class ActionPointTextLabel : MonoBehaviour
{
    [SerializeField]
    protected TextMesh textMesh;
    [SerializeField]
    protected Transform backgroundPivot;
    [SerializeField]
    protected Transform backgroundBody;
    [SerializeField]
    protected Transform backgroundEnd;

    [SerializeField]
    protected float marginLeft;
    [SerializeField]
    protected float marginRight;

    public virtual void SetText(string text)
    {
        textMesh.text = text;
        UpdateBackground();
    }

    public virtual void UpdateBackground()
    {
        var lines = textMesh.text.Split('\n');

        if (lines.Length > 1)
        {
            textMesh.fontSize = 30;
            textMesh.lineSpacing = 0.8f;
        }

        // Example: margins 0.1 and 0.2 with a text width of 1.5 give a width of 1.8. With the body
        // at x 0, the end piece goes to x -1.8, so the background grows toward negative x.
        float backgroundWidth = marginLeft + textMesh.GetWidth() + marginRight;

        if (backgroundBody != null)
        {
            var scale = backgroundBody.localScale;
            scale.x = backgroundWidth;
            backgroundBody.localScale = scale;

            if (backgroundEnd != null)
            {
                var pos = backgroundEnd.localPosition;
                pos.x = backgroundBody.localPosition.x - backgroundWidth;
                backgroundEnd.localPosition = pos;
            }
        }
    }
}
