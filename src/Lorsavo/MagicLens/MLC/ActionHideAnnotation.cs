/*
 * Executable that, when run, calls SwitchFromAnnotationMode(true) on the app controller given at
 * construction, so leaving annotation mode can be queued like any other action.
 */
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;

namespace Lorsavo.MagicLens.MLC
{
    public class ActionHideAnnotation : IExecutable
    {
        private MagicLensAppController magicLensAppController;

        public ActionHideAnnotation(MagicLensAppController magicLensAppController)
        {
            this.magicLensAppController = magicLensAppController;
        }

        public void Execute()
        {
            magicLensAppController.SwitchFromAnnotationMode(true);
        }
    }
}
