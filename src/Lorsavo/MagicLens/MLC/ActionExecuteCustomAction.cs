/*
 * Executable that passes its stored parameter string to MagicLensApp.ExecuteCustomAction when run;
 * both the app and the parameter are fixed at construction.
 */
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.Core.UnityUtils;

namespace Lorsavo.MagicLens.MLC
{
	public class ActionExecuteCustomAction : IExecutable {
		private string actionParameter;
		private MagicLensApp app;

		public ActionExecuteCustomAction (MagicLensApp app, string actionParameter)
		{
			this.app = app;
			this.actionParameter = actionParameter;
		}

		public void Execute()
		{
			app.ExecuteCustomAction (actionParameter);
		}
	}
}
