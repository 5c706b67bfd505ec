/*
 * Fills a page from a config loaded for its own game object. After injection, Awake requests a
 * PageConfig; once it resolves, three sprites are requested from the repository and assigned
 * together when all have loaded. A nested gallery config from the same PageConfig is registered
 * for the gallery controller's game object before that object is activated.
 */
using System.Xml.Serialization;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.Serialization;
using Lorsavo.MagicLens.Experience.PageGallery;
using UnityEngine;
using UnityEngine.UI;


namespace Lorsavo.MagicLens.Project {
    public class ImageGalleryPage : MonoBehaviour {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();
        [SerializeField] private Image topLeftImage;
        [SerializeField] private Image bottomLeftImage;
        [SerializeField] private Image bottomRightImage;
        [SerializeField] private GalleryPageProvider galleryPageController;
        [Inject] protected ConfigProvider configProvider;
        [Inject] protected IRepository repository;

        private void Awake() {
            IoCContainer.Instance.BuildUp(this);
            // A null promise means no config exists for this object, and the page then gets no
            // images and no gallery activation.
            var pageConfigPromise = configProvider.GetConfigAsync<PageConfig>(gameObject);
            if (pageConfigPromise != null) {
                pageConfigPromise.OnResolved(LoadPageConfig);
            }
            else {
                Log.Error("No Configuration found for context " + gameObject.name);
            }
        }

        private void LoadPageConfig(PageConfig pageConfig) {
            var topLeftImageResource = repository.LoadSprite(pageConfig.TopLeftImage.ResourceId);
            var bottomLeftImageResource = repository.LoadSprite(pageConfig.BottomLeftImage.ResourceId);
            var bottomRightImageResource = repository.LoadSprite(pageConfig.BottomRightImage.ResourceId);


            //Promise to load resources...
            var spritesPromise = Promise.Sync(
                topLeftImageResource,
                bottomLeftImageResource,
                bottomRightImageResource
            );
            // Promise.Sync groups the three loads, so all sprites are assigned in one step after
            // every load resolves, and each resource's Data is read only then.
            spritesPromise.OnResolved(_ =>
                ResourceLoaded(topLeftImageResource.Data,
                    bottomLeftImageResource.Data,
                    bottomRightImageResource.Data));

            // The gallery is configured and shown right away, without waiting for the sprites;
            // registering first puts its config in place before activation runs its own setup.
            configProvider.RegisterConfig(galleryPageController.gameObject, pageConfig.TopRightGallery.Config);
            galleryPageController.gameObject.SetActive(true);
        }

        private void ResourceLoaded(Sprite topLeft, Sprite bottomLeft, Sprite bottomRight) {
            topLeftImage.sprite = topLeft;
            bottomLeftImage.sprite = bottomLeft;
            bottomRightImage.sprite = bottomRight;
        }

        /// <summary>
        /// XML shape of the page config: three image elements and one TopRightGallery element, each
        /// mapped by element name.
        /// </summary>
        [XmlRoot("PageConfig")]
        public class PageConfig {
            [XmlElement("TopLeftImage")] public ImageElement TopLeftImage;
            [XmlElement("BottomLeftImage")] public ImageElement BottomLeftImage;
            [XmlElement("BottomRightImage")] public ImageElement BottomRightImage;
            [XmlElement("TopRightGallery")] public TopRightGallery TopRightGallery;
        }

        [XmlRoot("TopRightGallery")]
        public class TopRightGallery {
            /// <summary>
            /// Kept as an XmlElementLazyRef and handed unchanged to RegisterConfig.
            /// </summary>
            [XmlElement("Config")] public XmlElementLazyRef Config;
        }
    }
}
