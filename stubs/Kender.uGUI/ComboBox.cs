// Stand-in for the Kender.uGUI ComboBox plug-in (Kender.uGUI.ComboBox): a drop-down list widget holding its items,
// the selected index and how many items its open list shows; it draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Kender.uGUI
{
    public class ComboBox : MonoBehaviour
    {
        [SerializeField]
        private List<ComboBoxItem> items = new List<ComboBoxItem>();

        [SerializeField]
        private int selectedIndex;

        [SerializeField]
        private int itemsToDisplay = 4;

        public ComboBoxItem[] Items
        {
            get { return items.ToArray(); }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { selectedIndex = value; }
        }

        /// <summary>
        /// How many items the open list shows at once.
        /// </summary>
        public int ItemsToDisplay
        {
            get { return itemsToDisplay; }
            set { itemsToDisplay = value; }
        }

        public void AddItems(params ComboBoxItem[] list)
        {
            items.AddRange(list);
        }

        public void ClearItems()
        {
            items.Clear();
        }
    }
}
