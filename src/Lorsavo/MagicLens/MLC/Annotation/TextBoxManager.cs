/*
 * Creates, tracks and removes TextBox objects cloned from itemTemplate under this transform. Each
 * box gets a new Id from a counter. Its click and edit-finished events are re-raised as manager
 * events that carry that Id. Screen points are converted to the boxes' local space for placement
 * and hit tests. GetRawData and SetRawData save and rebuild the set of boxes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Annotation
{
    public class TextBoxManager : MonoBehaviour
    {
        [SerializeField] GameObject itemTemplate;

        /// <summary>
        /// Next Id to hand out. It only grows and is not reset by Clear, so Ids stay distinct
        /// across clears and restores.
        /// </summary>
        int usedId;

        Color currentColor;
        readonly List<TextBox> textBoxes = new List<TextBox>();

        public event EventHandler<TextBoxClickedArgs> TextBoxClickedEvent;
        public event EventHandler<TextBoxClickedArgs> TextBoxInputFinishedEvent;

        public List<TextBoxData> GetRawData()
        {
            var list = new List<TextBoxData>();
            foreach (var t in textBoxes)
            {
                list.Add(t.GetData());
            }
            return list;
        } 
        public void SetRawData(List<TextBoxData> list)
        {
            // Existing boxes are destroyed first. Restored boxes get new Ids, because Ids are not
            // part of TextBoxData.
            Clear();
            foreach (var t in list)
            {
                AddTextBox(t);
            }
        }

        public void SetActive(bool active)
        {
            // Needs a CanvasGroup on this same GameObject. Turning raycasts off stops the boxes
            // from receiving pointer input.
            GetComponent<CanvasGroup>().blocksRaycasts = active;
        }

        public void AddTextBox(Vector2 pos)
        {
            // pos is a screen point. The saved-data overload below takes an already local
            // position.
            var textBox = CreateTextBoxInternal(ToLocal(pos));
            textBoxes.Add(textBox);
        }

        public void AddTextBox(TextBoxData data)
        {
            var textBox = CreateTextBoxInternal(data.pos);
            // Overrides the currentColor set at creation with the saved color.
            textBox.SetTextColor(data.color);
            textBox.Text = data.text;
            textBoxes.Add(textBox);
        }

        public void Clear()
        {
            while (textBoxes.Count > 0)
            {
                Destroy(textBoxes[0].gameObject);
                textBoxes.RemoveAt(0);
            }
        }

        public List<int> GetTextBoxesAtPoint(Vector2 pos)
        {
            var list = new List<int>();
            // Converts once here, because TextBox.ContainsPoint works in local space.
            pos = ToLocal(pos);
            for (int i = 0; i < textBoxes.Count; i++)
            {
                var t = textBoxes[i];
                if (t.ContainsPoint(pos))
                {
                    // Returns box Ids, not list indices.
                    list.Add(t.Id);
                }
            }
            return list;
        }

        public bool RemoveTextBoxAtPoint(Vector2 pos)
        {
            var list = GetTextBoxesAtPoint(pos);
            if (list.Count > 0)
            {
                // Only the first hit, in creation order, is removed.
                RemoveTextBoxById(list[0]);
                return true;
            }
            return false;
        }

        public void RemoveTextBoxById(int textBoxId)
        {
            // Ids given out by this manager are distinct, so at most one box matches.
            for (int i = 0; i < textBoxes.Count; i++)
            {
                var item = textBoxes[i];
                if (item.Id == textBoxId)
                {
                    Destroy(textBoxes[i].gameObject);
                    textBoxes.RemoveAt(i);
                }
            }
        }

        public void SetTextColor(int textBoxId, Color textColor)
        {
            var txt = GetTextBoxById(textBoxId);
            
            // An unknown Id is ignored.
            if (txt != null)
                txt.SetTextColor(textColor);
        }

        public void SetTextColor(Color textColor)
        {
            // Only boxes created after this call use the new color.
            currentColor = textColor;
        }

        public void Edit(int textBoxId)
        {
        }

        public string GetText(int textBoxId)
        {
            var box = GetTextBoxById(textBoxId);

            if (box != null)
                return box.Text;
            // null stands for an unknown Id.
            return null;
        }

        TextBox GetTextBoxById(int textBoxId)
        {
            for (int i = 0; i < textBoxes.Count; i++)
            {
                var item = textBoxes[i];
                if (item.Id == textBoxId)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// A screen point in the text boxes' space (their anchoredPosition), seen through the canvas camera.
        /// </summary>
        Vector2 ToLocal(Vector2 screenPoint)
        {
            Canvas canvas = GetComponentInParent<Canvas>().rootCanvas;
            Vector2 local;
            // An overlay canvas must pass a null camera to RectTransformUtility, while other
            // render modes use the canvas's camera.
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, screenPoint,
                canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera, out local);
            return local;
        }

        TextBox CreateTextBoxInternal(Vector2 p)
        {
            var go = Instantiate(itemTemplate);
            go.transform.SetParent(transform, false);
            go.GetComponent<RectTransform>().anchoredPosition = p;
            var tb = go.GetComponent<TextBox>();
            tb.SetTextColor(currentColor);
            tb.ClickedEvent += HandleTBClickedEvent;
            tb.InputFinishedEvent += HandleTextBoxInputFinishedEvent;
            // Post-increment: the first box gets 0, and the counter moves on to 1.
            tb.Id = usedId++;
            // Every new box, including restored ones, is focused for editing right away.
            tb.Activate();
            return tb;
        }


        void HandleTBClickedEvent(object sender, EventArgs e)
        {
            // Only TextBox events are subscribed, so the sender is always a TextBox.
            TextBox tb = (TextBox) sender;
            OnTextBoxClickedEvent(tb.Id);
        }
        void HandleTextBoxInputFinishedEvent(object sender, EventArgs e)
        {
            TextBox tb = (TextBox) sender;
            OnTextBoxInputFinishedEvent(tb.Id);
        }

        void OnTextBoxClickedEvent(int textBoxId)
        {
            EventHandler<TextBoxClickedArgs> handler = TextBoxClickedEvent;
            if (handler != null) handler(this, new TextBoxClickedArgs(textBoxId));
        }

        void OnTextBoxInputFinishedEvent(int textBoxId)
        {
            EventHandler<TextBoxClickedArgs> handler = TextBoxInputFinishedEvent;
            if (handler != null) handler(this, new TextBoxClickedArgs(textBoxId));
        }


        #region EventData

        /// <summary>
        /// Used by both manager events to carry the Id of the box involved.
        /// </summary>
        public class TextBoxClickedArgs : EventArgs
        {
            public readonly int Id;

            public TextBoxClickedArgs(int Id)
            {
                this.Id = Id;
            }
        }

        #endregion

        /// <summary>
        /// Serializable so that saved box lists can be stored and later passed back to SetRawData.
        /// </summary>
        [Serializable]
        public class TextBoxData
        {
            public Color color;
            public string text;
            public Vector2 pos;
        }
    }
}
