/*
 * Opens a repository resource as a document and records its use in the current session. Execute
 * resolves the file path, logs a Show entry, subscribes to the application pause event and then
 * opens the file. The first pause event after that which reports the app as not paused counts as
 * the document being closed. The handler then unsubscribes and logs a matching Hide entry.
 */
using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.Utils;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.MLC.Session;

namespace Lorsavo.MagicLens.MLC
{
	public class ActionViewDocument : IExecutable {

		[Inject]
		protected IRepository repository;
		[Inject]
		protected ISessionManager sessionManager;
		[Inject]
		protected IUnityProvider unityProvider;

	    private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();
	    private string resourceId;
		private MagicLensApp app;
		private ModelController.AnimationDirection animationDirection;

		public ActionViewDocument (MagicLensApp app, string resourceId)
		{
			IoCContainer.Instance.BuildUp(this);
			this.app = app;
			this.resourceId = resourceId;
		}

		public void Execute()
		{
			if (app == null)
			{
				Log.Error("Cannot show PDF. MagicLensApp not available");
				return;
			}
			// A null path means the resource wasn't found; in that case nothing is logged to the
			// session and nothing is opened.
			string pathToPdf = repository.GetFilePath(resourceId, true, ResourceType.All);
	        if (pathToPdf == null)
	        {
	            Log.Error("ActionViewDocument can not find the resource: " + resourceId);
	            return;
	        }

			sessionManager.LogEntry(new SessionEntry(sessionManager.CurrentSession.Id, "OpenDocument", resourceId, ActionType.Show));

			// Removing before adding keeps repeated Execute calls from stacking handlers, so each
			// resume logs a single Hide entry.
			unityProvider.ApplicationPauseEvent -= HandleApplicationPause;
			unityProvider.ApplicationPauseEvent += HandleApplicationPause;

	        ApplicationUtil.OpenDocument(pathToPdf, repository, "MagicLensApplication");
		}

		private void HandleApplicationPause(object sender, ApplicationPauseEventArgs e)
		{
			if (!e.IsPaused)
			{
				unityProvider.ApplicationPauseEvent -= HandleApplicationPause;

				LogDocumentClosed();
			}
		}

		private void LogDocumentClosed()
		{
			sessionManager.LogEntry(new SessionEntry(sessionManager.CurrentSession.Id, "OpenDocument", resourceId, ActionType.Hide));
		}
	}
}
