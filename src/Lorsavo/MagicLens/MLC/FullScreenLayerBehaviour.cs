/*
 * Unity component holding the full-screen layer's image controls and black backdrop. A pointer
 * press anywhere on it raises LayerClickedEvent, and Alpha reads or writes only the backdrop's
 * opacity.
 */
using System;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.MLC
{
	public class FullScreenLayerBehaviour : MLLayerBaseBehaviour, IPointerDownHandler
	{
        [SerializeField]
        Image imageCtrl;

        [SerializeField]
        RawImage rawImageCtrl;

        [SerializeField]
        BaseMonoBehaviourTransition transition;

        [SerializeField]
        Image imageBlackBackground;

        public event Action LayerClickedEvent;

        public Image Image { get { return imageCtrl; } }

        public RawImage RawImage { get { return rawImageCtrl; } }

        public IMLLayerTransition Transition { get { return transition; } }

        public float Alpha
        {
            get
            {
                return imageBlackBackground.color.a;
            }
            set
            {
                // Color is a value type, so the alpha is changed on a copy that is then written
                // back to the image.
                Color c = imageBlackBackground.color;
                c.a = value;
                imageBlackBackground.color = c;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            OnLayerClicked();
        }

        private void OnLayerClicked()
        {
            // Copying the delegate before the null check keeps a handler removed between the check
            // and the call from causing a null call.
            Action handler = LayerClickedEvent;
            if(handler != null)
            {
                handler();
            }
        }
    }
}
