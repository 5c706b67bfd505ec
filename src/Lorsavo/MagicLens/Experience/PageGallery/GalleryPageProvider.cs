using UnityEngine;

namespace Lorsavo.MagicLens.Experience.PageGallery
{
    /// <summary>
    /// The gallery on a page; its config is registered for its object (ConfigProvider).
    /// </summary>
    public class GalleryPageProvider : MonoBehaviour
    {
    }
}
