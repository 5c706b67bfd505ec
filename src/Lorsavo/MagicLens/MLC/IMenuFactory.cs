using Lorsavo.MagicLens.MLC.UI;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Defines an interface for a factory to create menu instances.
    /// </summary>
    public interface IMenuFactory
    {
        /// <summary>
        /// One creation method per menu bar component used by the app.
        /// </summary>
        MLMenu CreateMLMenu();

        MLViewMenu CreateMLViewMenu();

        MLHeaderBar CreateMLHeaderBar();

        MLFooterBar CreateMLFooterBar();
    }
}
