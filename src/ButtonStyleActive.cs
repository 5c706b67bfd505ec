/*
 * Keeps a button's look in step with an active flag: SetActive stores the flag, and UpdateStyle
 * applies it to an optional child object, the background colour, the icon colour and the icon
 * sprite, using the colours in Constants. Awake applies the inactive style once, so the button
 * starts in a known state.
 */
using Lorsavo.MagicLens.MLC;
using UnityEngine;
using UnityEngine.UI;

public class ButtonStyleActive : MonoBehaviour
{
    [SerializeField]
    private GameObject activateOnActive;

    [SerializeField]
    private Image imageBackground;

    [SerializeField]
    private Image imageIcon;

    [SerializeField]
    private Sprite spriteIconActive;

    [SerializeField]
    private Sprite spriteIconInactive;

    private bool active;

    [SerializeField]
    private bool changeColorIcon = true;

    public Button Button
    {
        get { return GetComponent<Button>(); }
    }

    private void Awake()
    {
        if (Button != null)
        {
            // don't display focused color
            var colors = Button.colors;
            // ColorBlock is a struct, so the copy must be assigned back for hover and selection to
            // show the normal tint.
            colors.highlightedColor = colors.normalColor;
            Button.colors = colors;
        }

        UpdateStyle();
    }

    private void UpdateStyle()
    {
        if (activateOnActive != null)
            activateOnActive.SetActive(active);

        if (imageBackground != null)
            imageBackground.color = active ? Constants.BackgroundColorActive : Constants.BackgroundColorInActive;

        if (imageIcon != null)
        {
            if (changeColorIcon)
                imageIcon.color = active ? Constants.IconColorActive : Constants.IconColorInActive;

            // The sprite is swapped only when both sprites are set, so a missing sprite leaves the
            // current icon as it is.
            if (spriteIconActive != null && spriteIconInactive != null)
                imageIcon.sprite = active ? spriteIconActive : spriteIconInactive;
        }
    }

    public void SetActive(bool active)
    {
        this.active = active;
        UpdateStyle();
    }

    public bool GetActive()
    {
        return active;
    }

    /// <summary>
    /// This colour holds only until the next UpdateStyle call, and only if changeColorIcon is true.
    /// </summary>
    public void SetIconColor(Color color)
    {
        if (imageIcon != null)
            imageIcon.color = color;
    }
}
