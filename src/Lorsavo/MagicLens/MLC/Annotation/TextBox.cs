/*
 * A movable text annotation built on an InputField. Dragging moves it by the gesture's local
 * delta. A pointer press shorter than tapTime counts as a tap: it raises ClickedEvent and reopens
 * the field for editing. When editing ends, the field is disabled and InputFinishedEvent is
 * raised. Its manager assigns Id and uses GetData to save it.
 */
using System;
using Lorsavo.MagicLens.Core.InputController;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Annotation
{
    /// <summary>
    /// This class represents a persistent Text box in the scene
    /// </summary>
    public class TextBox : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragGestureHandler
    {
        [SerializeField] InputField inputField;

        int id;

        float downTime;
        /// <summary>
        /// Seconds: a press released sooner than this counts as a tap.
        /// </summary>
        const float tapTime = 0.2f;

        public event EventHandler ClickedEvent;
        public event EventHandler InputFinishedEvent;

        void Awake()
        {
            inputField.onEndEdit.AddListener(HandleEditEnded);
        }

        void HandleEditEnded(string text)
        {
            // The field stays disabled until the next tap enables it again.
            inputField.enabled = false;
            OnInputFinishedEvent();
        }

        public void Activate()
        {
            inputField.ActivateInputField();
        }

        public void OnDrag(DragEventData eventData)
        {
            // Adds the gesture's local delta, so the box follows the pointer in its parent's
            // space.
            GetComponent<RectTransform>().anchoredPosition += eventData.LocalDelta;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            downTime = Time.time;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Example: down at 3.00 s and up at 3.15 s gives 0.15 < 0.2, so it is a tap. A longer
            // press, such as a drag, is not.
            if (Time.time - downTime < tapTime)
            {
                OnClickedEvent();
                inputField.enabled = true;
                inputField.ActivateInputField();
            }
        }

        /// <summary>
        /// pos must be in the same space as anchoredPosition; the manager converts it with ToLocal.
        /// </summary>
        public bool ContainsPoint(Vector2 pos)
        {
            var boxRect = GetComponent<RectTransform>();

            var inputRect = inputField.GetComponent<RectTransform>();

            // The rect is the input field's size centered on the box position. At (100, 50) with
            // size (200, 40), it spans x 0..200 and y 30..70.
            return new Rect(
                    boxRect.anchoredPosition.x - inputRect.sizeDelta.x/2,
                    boxRect.anchoredPosition.y - inputRect.sizeDelta.y/2,
                    inputRect.sizeDelta.x,
                    inputRect.sizeDelta.y)
                .Contains(pos);
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public void SetTextColor(Color textColor)
        {
            inputField.textComponent.color = textColor;
        }

        public string Text
        {
            get { return inputField.text; }
            set { inputField.text = value; }
        }

        /// <summary>
        /// Snapshot of the text, color and local position, which is the form that
        /// TextBoxManager.AddTextBox(TextBoxData) restores.
        /// </summary>
        public TextBoxManager.TextBoxData GetData()
        {
            return new TextBoxManager.TextBoxData()
            {
                text = Text,
                color = inputField.textComponent.color,
                pos = GetComponent<RectTransform>().anchoredPosition
            };
        }

        void OnClickedEvent()
        {
            EventHandler handler = ClickedEvent;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        void OnInputFinishedEvent()
        {
            EventHandler handler = InputFinishedEvent;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
