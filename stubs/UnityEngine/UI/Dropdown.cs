// Stand-in for the Unity engine (UnityEngine.UI.Dropdown): options and the selected value (shown in the caption
// text); a click opens a "Dropdown List" child with one "Item <i>: <text>" per option, and a click on an item
// selects it and closes the list.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private Text m_CaptionText;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        private GameObject list;

        public Text captionText
        {
            get { return m_CaptionText; }
            set { m_CaptionText = value; RefreshShownValue(); }
        }

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; RefreshShownValue(); }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0)
                {
                    return;
                }
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText != null)
            {
                // An out-of-range value shows an empty caption here, where Unity clamps it and
                // shows that option: with value 4 and two options, Unity shows the second.
                m_CaptionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                m_Options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                Show();
            }
        }

        /// <summary>
        /// Builds a bare child with one Text object per option, where Unity clones the dropdown's
        /// template and adds a blocker behind the list.
        /// </summary>
        public void Show()
        {
            if (list != null)
            {
                return;
            }
            list = new GameObject("Dropdown List", typeof(RectTransform));
            list.transform.SetParent(transform, false);
            for (int i = 0; i < m_Options.Count; i++)
            {
                GameObject item = new GameObject("Item " + i + ": " + m_Options[i].text, typeof(Text), typeof(Item));
                item.transform.SetParent(list.transform, false);
                item.GetComponent<Text>().text = m_Options[i].text;
                item.GetComponent<Item>().Set(this, i);
            }
        }

        /// <summary>
        /// Destroys the list at once, where Unity fades it out and destroys it after a short delay.
        /// </summary>
        public void Hide()
        {
            if (list != null)
            {
                Destroy(list);
                list = null;
            }
        }

        /// <summary>An item of the open list; it takes the press itself, as Unity's item toggles do.</summary>
        private sealed class Item : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
        {
            private Dropdown dropdown;
            private int index;

            internal void Set(Dropdown owner, int optionIndex)
            {
                dropdown = owner;
                index = optionIndex;
            }

            public void OnPointerDown(PointerEventData eventData)
            {
            }

            public void OnPointerClick(PointerEventData eventData)
            {
                dropdown.value = index;
                dropdown.Hide();
            }
        }
    }
}
