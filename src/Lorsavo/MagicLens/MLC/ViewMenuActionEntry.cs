/*
 * Defines a menu entry whose trigger runs an attached action; with no action attached, triggering
 * only logs a Unity warning.
 */
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public class ViewMenuActionEntry : ViewMenuEntry
    {
        public ViewMenuActionEntry(string title) : base(title)
        {
        }

        /// <summary>
        /// When this holds an ActionShowView, the controller maps that view to this entry's menu
        /// item for highlighting.
        /// </summary>
        public IExecutable ActionItem { get; set; }

        public void Trigger()
        {
            if (ActionItem != null)
            {
                ActionItem.Execute();
            }
            else
            {
                Debug.LogWarning("no action item in menu entry");
            }
        }
    }
}
