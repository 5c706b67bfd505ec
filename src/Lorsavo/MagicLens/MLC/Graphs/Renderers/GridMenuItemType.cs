/*
 * Kinds of items a grid menu can hold, from folders to documents.
 */
namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public enum GridMenuItemType
    {
        Folder,
        URL,
        ARScene,
        I3dScene,
        Shortcut,
        Slideshow,
        Document
    }
}
