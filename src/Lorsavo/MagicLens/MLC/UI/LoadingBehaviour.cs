using UnityEngine;

namespace Lorsavo.MagicLens.MLC.UI
{
    /// <summary>
    /// The loading screen of the UI layer: visible while its object is active.
    /// </summary>
    public class LoadingBehaviour : MonoBehaviour
    {
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
