/*
 * Loads a loadable slideshow item for a page, calls back once loaded, and unloads it.
 */
using System;

namespace Lorsavo.MagicLens.MLC
{
    public interface ISlideshowPageItemLoader
    {
        void Load(SlideshowPageItemLoadable loadableItem, Action<SlideshowPageItemLoadable> cbLoaded, int page);

        bool IsLoaded();

        void Unload();
    }
}
