// Stand-in for the Kender.uGUI ComboBox plug-in (Kender.uGUI.ComboBoxItem): one entry of a combo box, its caption.
using System;
using UnityEngine;

namespace Kender.uGUI
{
    [Serializable]
    public class ComboBoxItem
    {
        [SerializeField]
        private string caption;

        public ComboBoxItem()
        {
        }

        public ComboBoxItem(string caption)
        {
            this.caption = caption;
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }
    }
}
