/*
 * Displays a file's thumbnail sprite through its own masked copy of the icon material, sized to
 * fit the icon container with a shadow border around it. Setting Icon creates that copy, fits the
 * icon and shadow, and raises IconChangedEvent; destroying the item destroys the copy.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Lorsavo.MagicLens.MLC.Browser
{
    public class FileItem : BrowserItem
    {
        public event EventHandler<EventArgs> IconChangedEvent;

        [SerializeField]
        Image icon;

        [SerializeField]
        RectTransform iconContainer;

        [SerializeField]
        Texture mask;

        [SerializeField]
        Image shadow;

        [SerializeField]
        int shadowBorder;

        private Sprite _sprite;

        public Sprite Icon
        {
            get 
            {
                return _sprite;
            }

            set
            {
                // The previous copy is destroyed first so repeated assignments keep only one
                // material per item.
                DestroyIconMaterial();

                iconMaterial = Instantiate(icon.material);
                iconMaterial.SetTexture("_MaskTex", mask);
                iconMaterial.SetTexture("_MainTex", value.texture);
                // Offset and scale select the sprite's rect inside its texture: a 64 by 64 rect at
                // x 128 in a 256 by 256 texture gives offset (0.5, 0) and scale (0.25, 0.25).
                Vector2 offset = new Vector2(value.rect.x / value.texture.width, value.rect.y / value.texture.height);
                iconMaterial.SetTextureOffset("_MainTex", offset);

                Vector2 scale = new Vector2(value.rect.width / value.texture.width, value.rect.height / value.texture.height);
                iconMaterial.SetTextureScale("_MainTex", scale);
                icon.material = iconMaterial;

                _sprite = value;

                CalculateIconAndShadowSize();
                OnIconChanged();
            } 
        }

        public RectTransform IconContainer
        {
            get 
            {
                return iconContainer;
            }
        }

        /// <summary>
        /// Fits the sprite into the container minus shadowBorder keeping its aspect ratio, and
        /// extends the shadow by the border. With a 200 by 200 container, border 10 and a 300 by
        /// 150 sprite, the icon becomes 190 by 95 and the shadow 200 by 105.
        /// </summary>
        void CalculateIconAndShadowSize()
        {
            float ratio = _sprite.rect.width/_sprite.rect.height;

            if(ratio >= 1) //width larger than height
            {
                float iconWidth = iconContainer.sizeDelta.x - shadowBorder;
                float iconHeight = iconWidth / ratio;

                icon.rectTransform.sizeDelta = new Vector2(iconWidth, iconHeight);
                shadow.rectTransform.sizeDelta = new Vector2(iconContainer.sizeDelta.x, iconHeight + shadowBorder);
            }
            else //height larger than width
            {
                float iconHeight = iconContainer.sizeDelta.y - shadowBorder;
                float iconWidth = iconHeight * ratio;

                icon.rectTransform.sizeDelta = new Vector2(iconWidth, iconHeight);
                shadow.rectTransform.sizeDelta = new Vector2(iconWidth + shadowBorder, iconContainer.sizeDelta.y);
            }

            // Moves the icon half a border left and border minus 2 up within the shadow, for
            // border 10 giving (-5, 8).
            icon.rectTransform.anchoredPosition = new Vector2(-shadowBorder / 2f, shadowBorder-2);
        }

        private void OnIconChanged()
        {
            EventHandler<EventArgs> handler = IconChangedEvent;
            if(handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #region Private

        /// <summary>
        /// The material copy is separate from the GameObject, so it is destroyed together with this
        /// item.
        /// </summary>
        private void OnDestroy()
        {
            DestroyIconMaterial();
        }

        void DestroyIconMaterial()
        {
            if (iconMaterial != null)
            {
                Destroy(iconMaterial);
                iconMaterial = null;
            }
        }

        Material iconMaterial;
        #endregion
    }
}
