using UnityEngine;
using Lorsavo.MagicLens.MLC.DataFormat;
using Lorsavo.MagicLens.MLC.UI;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Defines an interface for a factory to create instances of interface type <see cref="IModel"/>.
    /// </summary>
    public interface IModelFactory
    {
        /// <summary>
        /// Menus are identified by id, while the entries below are created from a display label.
        /// </summary>
        ViewMenu CreateMenu(string id);

        ViewMenuActionEntry CreateUserMenuActionEntry(string label);

        ViewMenuSubMenuEntry CreateUserMenuSubMenuEntry(string label);

        /// <summary>
        /// Action points are created from their id alone, without an owner argument.
        /// </summary>
        ActionPoint CreateActionPoint(string id);

        /// <summary>
        /// Create an instance of type <see cref="IScene"/>.
        /// </summary>
        /// <param name="id">The scene id.</param>
        /// <returns>An instance of type <see cref="IScene"/>.</returns>
        ARScene CreateARScene(string id, MagicLensApp magicLensApp);

        /// <summary>
        /// Counterpart of CreateARScene; both scene kinds need the app instance as well as the id.
        /// </summary>
        VRScene CreateVRScene(string id, MagicLensApp magicLensApp);

        /// <summary>
        /// Create an <see cref="IViewPoint"/>.
        /// </summary>
        /// <typeparam name="T">The expected config type.</typeparam>
        /// <param name="view">The owner <see cref="View"/>.</param>
        /// <param name="configId">The optional view point's config id. If set, the internal <see cref="ViewPoint.Config"/> is overwritten by the Config.</param>
        /// <returns>An instance of type <see cref="IBuilder<ViewPoint>"/>.</returns>
        IBuilder<IViewPoint> CreateViewPoint<T>(View view, T config);

        /// <summary>
        /// Create an instance of type <see cref="IModel"/>.
        /// </summary>
        /// <param name="id">The model id.</param>
        /// <param name="view">The owner <see cref="View"/>.</param>
        /// <returns>An instance of type <see cref="IModel"/>.</returns>
        Model CreateModel(string id, View view);

        /// <summary>
        /// Slideshow objects form a tree. Pages take their slideshow, rows take their page, and
        /// items take their row. Only slideshows and pages carry an id.
        /// </summary>
        Slideshow CreateSlideshow(string id, string name, MagicLensApp magicLensApp);

        SlideshowPage CreateSlideshowPage(string id, Slideshow slideshow);

        SlideshowPageRow CreateSlideshowPageRow(SlideshowPage page);

        SlideshowPageItemText CreateSlideshowPageItemText(SlideshowPageRow row);

        SlideshowPageItemImage CreateSlideshowPageItemImage(SlideshowPageRow row);

        SlideshowPageItemVideo CreateSlideshowPageItemVideo(SlideshowPageRow row);

        /// <summary>
        /// Targets can belong only to AR scenes, whereas views accept any Scene.
        /// </summary>
        Target CreateTarget(string id, ARScene scene);

        View CreateView(string id, string name, Scene scene);
    }
}
