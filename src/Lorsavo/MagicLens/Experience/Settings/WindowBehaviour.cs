using System;
using UnityEngine;

namespace Lorsavo.MagicLens.Experience.Settings
{
    /// <summary>
    /// A settings window: open while its game object is active; closing it raises WindowClosedEvent.
    /// </summary>
    public class WindowBehaviour : MonoBehaviour
    {
        public event EventHandler WindowClosedEvent;

        public bool IsOpen
        {
            get { return gameObject.activeSelf; }
        }

        public void OpenWindow()
        {
            gameObject.SetActive(true);
        }

        public void CloseWindow()
        {
            gameObject.SetActive(false);

            EventHandler handler = WindowClosedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
