/*
 * Swaps a button's image between an active and an inactive sprite, tracking the state in a flag
 * that starts inactive. Each state change reapplies the sprite at once, and OnEnable reapplies it
 * so a change made while the object was disabled shows when it is enabled again.
 */
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
    [RequireComponent(typeof(Button))]
    public class ToggleButtonIcon : MonoBehaviourWithLogger
    {
        [SerializeField] private Sprite inactiveSprite;
        [SerializeField] private Sprite activeSprite;
        private bool isActive;
        private Button button;

        /// <summary>
        /// Fetched on first use and cached; RequireComponent keeps a Button on the same object.
        /// </summary>
        private Button Button
        {
            get
            {
                if (this.button == null)
                {
                    this.button = this.GetComponent<Button>();
                }
                return this.button;
            }
        }

        public void ToggleIcon()
        {
            isActive = !isActive;
            UpdateButtonImage();
        }

        public void SetIconActive()
        {
            isActive = true;
            UpdateButtonImage();
        }

        public void SetIconInactive()
        {
            isActive = false;
            UpdateButtonImage();
        }

        private void OnEnable()
        {
            UpdateButtonImage();
        }

        private void UpdateButtonImage()
        {
            if (isActive)
            {
                this.Button.image.sprite = activeSprite;
            }
            else
            {
                this.Button.image.sprite = inactiveSprite;
            }
        }
    }
}
