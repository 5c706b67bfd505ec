/*
 * Lays out header buttons in a row from the right edge, giving each visible button a slot by its
 * position among the visible buttons in add order. AddButton sizes the button square, attaches a
 * HeaderButtonAnimation that reads slots back through ComputeButtonPosition, and snaps all visible
 * buttons to their slots.
 */
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace Lorsavo.MagicLens.MLC.UI
{
    public class HeaderButtonGroup : MonoBehaviourWithLogger
    {
        [SerializeField] private float buttonSize;
        [SerializeField] private float paddingRight;
        [SerializeField] private float spacing;
        [SerializeField] private float animationTime = 0.2f;
        private List<Button> buttons;
        private Dictionary<Button, HeaderButtonAnimation> buttonAnimations;
        private List<Button> visibleButtons;

        public HeaderButtonGroup()
        {
            this.buttons = new List<Button>();
            this.buttonAnimations = new Dictionary<Button, HeaderButtonAnimation>();
            this.visibleButtons = new List<Button>();
        }

        public float AnimationTime
        {
            get { return animationTime; }
        }

        public void AddButton(Button button)
        {
            var transform = button.GetComponent<RectTransform>();
            transform.sizeDelta = new Vector2(buttonSize, buttonSize);

            var animation = button.GetComponent<HeaderButtonAnimation>();
            if (animation == null)
            {
                animation = button.gameObject.AddComponent<HeaderButtonAnimation>();
            }
            animation.SetHeaderButtonGroup(this, button);

            this.buttons.Add(button);
            // Adding the same button twice throws here, since the dictionary key already exists.
            this.buttonAnimations.Add(button, animation);
            this.visibleButtons.Add(button);

            this.UpdateButtonPositions();
        }

        internal float ComputeButtonPosition(Button button)
        {
            int index = this.GetIndex(button);
            if (index == -1)
            {
                // A button that is not visible keeps its current x position.
                return button.GetComponent<RectTransform>().anchoredPosition.x;
            }
            else
            {
                return this.ComputePosition(index);
            }
        }

        private void UpdateButtonPositions()
        {
            // Sets positions directly, without the animated slide.
            foreach (Button button in this.visibleButtons)
            {
                var transform = button.GetComponent<RectTransform>();
                var position = transform.anchoredPosition;
                position.x = this.ComputeButtonPosition(button);
                transform.anchoredPosition = position;
            }
        }

        private float ComputePosition(int index)
        {
            // Slots grow leftward: with padding 10, size 40 and spacing 5, index 0 sits at -10 and
            // index 2 at -(10 + 45 * 2) = -100.
            float position = this.paddingRight + (this.buttonSize + this.spacing) * index;
            return -position;
        }

        private int GetIndex(Button button)
        {
            // Counts only visible buttons in add order, so hidden buttons leave no gap; returns -1
            // when the button is not visible.
            int index = 0;
            foreach (Button item in this.buttons)
            {
                if (this.visibleButtons.Contains(item))
                {
                    if (item == button)
                    {
                        return index;
                    }
                    index++;
                }
            }

            return -1;
        }
    }
}
