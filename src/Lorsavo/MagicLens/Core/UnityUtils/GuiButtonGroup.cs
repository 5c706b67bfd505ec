using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    /// <summary>
    /// A row of buttons (the buttons on its object's children and those added) that can be shown and hidden one
    /// by one. Reports when the row changes and when one of its buttons is pressed (the sender is the button).
    /// </summary>
    public class GuiButtonGroup : MonoBehaviour
    {
        private readonly List<Button> buttons = new List<Button>();

        /// <summary>
        /// Raised when a button was shown or hidden.
        /// </summary>
        public event EventHandler ChangedEvent;

        /// <summary>
        /// Raised when a button of the group is pressed; the sender is the button.
        /// </summary>
        public event EventHandler ButtonPressedEvent;

        public void AddButton(Button button, bool visible)
        {
            Register(button);
            SetVisible(button, visible);
        }

        public void ShowButton(Button button)
        {
            SetVisible(button, true);
        }

        public void HideButton(Button button)
        {
            SetVisible(button, false);
        }

        private void Awake()
        {
            foreach (Transform child in transform)
            {
                Button button = child.GetComponent<Button>();
                if (button != null)
                {
                    Register(button);
                }
            }
        }

        private void Register(Button button)
        {
            if (buttons.Contains(button))
            {
                return;
            }
            buttons.Add(button);
            button.onClick.AddListener(() =>
            {
                EventHandler handler = ButtonPressedEvent;
                if (handler != null)
                {
                    handler(button, EventArgs.Empty);
                }
            });
        }

        private void SetVisible(Button button, bool visible)
        {
            if (button.gameObject.activeSelf == visible)
            {
                return;
            }
            button.gameObject.SetActive(visible);
            EventHandler handler = ChangedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
