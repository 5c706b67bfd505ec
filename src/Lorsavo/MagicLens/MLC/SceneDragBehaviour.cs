using System;
using Lorsavo.MagicLens.Core.InputController;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Sits on a scene's background and reports the one-finger drags on it.
    /// </summary>
    public class SceneDragBehaviour : MonoBehaviour, IDragGestureHandler
    {
        public event EventHandler<DragEventArgs> DragEvent;

        public void OnDrag(DragEventData eventData)
        {
            EventHandler<DragEventArgs> handler = DragEvent;
            if (handler != null)
            {
                handler(this, new DragEventArgs(eventData));
            }
        }
    }
}
