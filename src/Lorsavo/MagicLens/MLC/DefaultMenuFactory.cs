using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.MLC.UI;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Creates the app's menus and bars; the IoC container constructs each with the services its constructor takes.
    /// </summary>
    public class DefaultMenuFactory : IMenuFactory
    {
        public MLMenu CreateMLMenu()
        {
            return IoCContainer.Instance.Resolve<MLMenu>();
        }

        public MLViewMenu CreateMLViewMenu()
        {
            return IoCContainer.Instance.Resolve<MLViewMenu>();
        }

        public MLHeaderBar CreateMLHeaderBar()
        {
            return IoCContainer.Instance.Resolve<MLHeaderBar>();
        }

        public MLFooterBar CreateMLFooterBar()
        {
            return IoCContainer.Instance.Resolve<MLFooterBar>();
        }
    }
}
