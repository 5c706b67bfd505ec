/*
 * Keeps a grid's start axis matched to the screen orientation: horizontal when the screen is wider
 * than tall, and vertical otherwise, including on a square screen. Update compares the stored size
 * every frame and reassigns the axis only when width or height changes.
 */
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Authorization
{
    public class LoginOrientationSwitch : MonoBehaviourWithLogger
    {
        [SerializeField] private GridLayoutGroup gridLayoutGroup;

        private Vector2 currentScreenSize;

        private void Awake()
        {
            UpdateCurrentOrientation();
        }

        private void Update()
        {
            if (currentScreenSize.x != Screen.width || currentScreenSize.y != Screen.height)
            {
                UpdateCurrentOrientation();
            } 
        }

        private void UpdateCurrentOrientation()
        {
            currentScreenSize = new Vector2(Screen.width, Screen.height);
            gridLayoutGroup.startAxis = currentScreenSize.x > currentScreenSize.y ? GridLayoutGroup.Axis.Horizontal : GridLayoutGroup.Axis.Vertical;
        }
    }
}
