/*
 * Records one live session at a time and packages it for a repository. StartSession creates a
 * Session and its SessionEntries under an id built from the UTC start time. Every file written
 * afterwards (entries, shared screenshots, annotation images and data) lands in a per-session
 * temporary directory. SaveSession serializes the session, zips that whole directory and stores it
 * under browser/sessions/<id>. The load methods go the other way, reading sessions, entries,
 * annotations and textures from the repository and returning them as promises. The logging and
 * saving calls need StartSession to have run first, since they dereference the current session.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using Lorsavo.MagicLens.Core.Utils;
using Lorsavo.MagicLens.Core.Utils.Extensions;
using Lorsavo.MagicLens.MLC.Annotation;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.Async;

namespace Lorsavo.MagicLens.MLC.Session
{
	public class SessionManager : ISessionManager
	{
		private static readonly Lorsavo.MagicLens.Core.Logger.ILogger Log = LoggerFactory.GetLoggerForClass ();

		/// <summary>
		/// Repository folder holding one zipped package per session; also the path of the root node
		/// built by LoadFileSystemObject.
		/// </summary>
		private const string SessionPath = "browser/sessions";
		private const string SyncedSessionPath = "browser/sessions/synced";
		private const string ScreenshotName = "screenshot.png";
		private const string AnnotatedScreenName = "annotated_screenshot.png";
		/// <summary>
		/// Base name of each annotation's data file. The serializer's FileExtension is appended
		/// both in SaveAnnotation and in PrepareAnnotationId, so the two stay in agreement.
		/// </summary>
		private const string AnnotationDataName = "annotation_data";

		private Lorsavo.MagicLens.Core.Repository.IRepository repository;
		private ISessionSerialization sessionSerialization;

		/// <summary>
		/// Local directory under Application.temporaryCachePath, named after the id from
		/// StartSession. GetSessionFilePath places every written file below it, and SaveSession
		/// zips it as a whole.
		/// </summary>
		private string tempSessionPath;

		private Session currentSession;
		private SessionEntries currentSessionEntries;

		public SessionManager (Lorsavo.MagicLens.Core.Repository.IRepository repository, ISessionSerialization sessionSerialization)
		{
			this.repository = repository;
			this.sessionSerialization = sessionSerialization;
		}

		public Session CurrentSession {
			get { return currentSession; }
		}

		/// <summary>
		/// Name of the main session file inside a package: "session" plus the serializer's
		/// extension. LoadSession reads it back under the same name.
		/// </summary>
		private string SessionFileName {
			get { return "session" + sessionSerialization.FileExtension; }
		}

		/// <summary>
		/// Replaces the session id with one derived from a Unix-millisecond timestamp and copies it
		/// into the entries and each logged entry. tempSessionPath is left unchanged, so files keep
		/// going to the old directory while SaveSession uploads under the new id. Requires an
		/// active session.
		/// </summary>
		public void SetCreatedAtTimestamp(long timestamp) {
			DateTime dateTime = timestamp.ConvertUnixMillisecondsToDate ();
			string newId = string.Format ("session_{0}.mls", FormatDateTime(dateTime));

			currentSession.Id = newId;
			currentSessionEntries.Id = newId;

			for (int i = 0; i < currentSessionEntries.Entries.Count; i++) {
				currentSessionEntries.Entries[i].SessionId = newId;
			}
		}

		/// <summary>
		/// When a session is already running, the meeting notes are unescaped into it and it is
		/// saved before the new one replaces it, so its files are zipped from its own temp
		/// directory.
		/// </summary>
		public void StartSession(MagicLensApp magicLensApp) {
			if (currentSession != null) {
				// finishing the current session and start with a new one.
				currentSession.Notes = Uri.UnescapeDataString(magicLensApp.MeetingNotes.Text);
				SaveSession ();
			}
			// clean meeting notes and remove all text from input field
			magicLensApp.MeetingNotes.Text = string.Empty;
			magicLensApp.MeetingNotes.SelectAll = true;

			DateTime dateTime = DateTime.UtcNow;

			// The id has one-second resolution, so two sessions started in the same second share
			// an id and a temp directory.
			string id = string.Format ("session_{0}.mls", FormatDateTime(dateTime));
			this.tempSessionPath = PathUtils.CombinePathForward(Application.temporaryCachePath, id);

			currentSession = new Session (id);
			currentSession.UserNickname = magicLensApp.UserNickname;
			currentSession.Notes = string.Empty;
			currentSession.StartTimestamp = dateTime;
			// Only the entries file follows the serializer's extension; the dialog file name is
			// fixed as JSON.
			currentSession.SessionEntriesId = "session_entries" + sessionSerialization.FileExtension;
			currentSession.SessionDialogId = "session_dialog.json";

			currentSessionEntries = new SessionEntries (id);

			// This Show entry goes only to SendToLivestream and is not added to
			// currentSessionEntries; SaveSession sends the matching Hide entry.
			SessionEntry sessionEntry = new SessionEntry (id, typeof(Session).Name, id, ActionType.Show);
			this.SendToLivestream (sessionEntry);

			Log.Info ("Start session: " + id);
		}

		/// <summary>
		/// Writes the session, entries and dialog files into the temp directory before zipping,
		/// because the zip takes whatever is on disk at that moment. FileMode.Create overwrites
		/// files from an earlier save of the same session.
		/// </summary>
		public void SaveSession() {
			Log.Info ("Save session: " + currentSession.Id);

			string sessionFilePath = GetSessionFilePath(this.SessionFileName);

			using(FileStream fileStream = new FileStream(sessionFilePath, FileMode.Create)) {
				sessionSerialization.WriteSession (fileStream, currentSession);
			}

			string sessionEntriesFilePath = GetSessionFilePath(currentSession.SessionEntriesId);

			using(FileStream fileStream = new FileStream(sessionEntriesFilePath, FileMode.Create)) {
				sessionSerialization.WriteSessionEntries (fileStream, currentSessionEntries);
			}
			string sessionDialogFilePath = GetSessionFilePath("session_dialog.json");
			Stream fileStreamDialog = new FileStream(sessionDialogFilePath, FileMode.Create);
			StreamWriter writer = new StreamWriter(fileStreamDialog);

			writer.WriteLine(currentSession.SessionDialog);
			writer.Close();

			// send package to repository
			string destinationPath = PathUtils.CombinePathForward(SessionPath, currentSession.Id);
			using (MemoryStream stream = new MemoryStream ()) {
				ZipUtils.ZipFile (stream, this.tempSessionPath);
				// Rewinds the filled stream so SaveStream reads the archive from its first byte.
				stream.Position = 0;
				this.repository.SaveStream (destinationPath, stream);
			}
            SessionEntry sessionEntry = new SessionEntry (currentSession.Id, typeof(Session).Name, currentSession.Id, ActionType.Hide);
            this.SendToLivestream (sessionEntry);
		}

		public void LogEntry(SessionEntry sessionEntry) {
			this.currentSessionEntries.Add (sessionEntry);
			this.SendToLivestream (sessionEntry);
		}

		/// <summary>
		/// Reads the current session id to build the entry, so calling it before StartSession
		/// throws a NullReferenceException.
		/// </summary>
		public void LogEntry(IEntity entity, ActionType actionType) {
			SessionEntry sessionEntry = SessionEntry.Create (this.currentSession.Id, entity, actionType);
			LogEntry (sessionEntry);
		}

		public void SaveSharedScreenshot(string sourceScreenshotFilePath) {
			Log.Info ("SaveSharedScreenshot: " + sourceScreenshotFilePath);
			if (!File.Exists (sourceScreenshotFilePath)) {
				Log.Error ("Cannot add shared screenshot to session because file does not exist");
				return;
			}

			// Shared screenshots are numbered by how many the session already holds, e.g. the
			// third becomes sharedScreenshots/sharedScreenshot_2.png. File.Copy without overwrite
			// throws if that target already exists.
			string screenshotId = PathUtils.CombinePathForward ("sharedScreenshots", "sharedScreenshot_" + this.currentSession.SharedScreenshots.Count + ".png");
			string targetFilePath = GetSessionFilePath(screenshotId);

			// copy screenshotfile
			File.Copy (sourceScreenshotFilePath, targetFilePath);

			SessionSharedScreenshot sessionSharedScreenshot = new SessionSharedScreenshot (screenshotId);
			currentSession.SharedScreenshots.Add (sessionSharedScreenshot);
		}

		/// <summary>
		/// Stores one annotation in its own folder annotation/&lt;n&gt;, where n is the number of
		/// annotations saved before it. The folder gets the original and annotated screenshots as
		/// PNG, a thumbnail, and serialized data pointing at both images. The returned data file
		/// id, e.g. annotation/0/annotation_data plus the extension, is also used as the session
		/// annotation's id and name.
		/// </summary>
		public string SaveAnnotation(AnnotationData annotation)
		{
			string directory = string.Format ("annotation/{0}", this.currentSession.Annotations.Count);
			Log.Info ("Save annotation: " + directory);

			string screenshotId = PathUtils.CombinePathForward (directory, ScreenshotName);
			string screenFilePath = GetSessionFilePath(screenshotId);
			using (FileStream fileStream = new FileStream(screenFilePath, FileMode.Create)) {
				SaveTexture (fileStream, annotation.OriginalScreenshot);	
			}

			string annotatedId = PathUtils.CombinePathForward (directory, AnnotatedScreenName);
			string annotatedFilePath = GetSessionFilePath(annotatedId);
			using (FileStream fileStream = new FileStream(annotatedFilePath, FileMode.Create)) {
				SaveTexture (fileStream, annotation.AnnotatedScreenshot);
			}

			// save files
			string fileName = PathUtils.CombinePathForward (directory, AnnotationDataName + sessionSerialization.FileExtension);

			SessionAnnotationData data = new SessionAnnotationData (fileName);
			data.ScreenshotId = screenshotId;
			data.AnnotatedScreenId = annotatedId;
			data.AnnotationData = annotation;

			// save thumb file
			string thumbId = PathUtils.CombinePathForward (directory, ".thumbs/annotated_screenshot.png");
			string thumbFilePath = GetSessionFilePath (thumbId);
			using (FileStream fileStream = new FileStream (thumbFilePath, FileMode.Create)) {
				// The thumbnail comes from ResizeTexture with 220 and is destroyed right after
				// encoding, as nothing else keeps a reference to it.
				Texture2D thumb = annotation.AnnotatedScreenshot.ResizeTexture (220);
				SaveTexture (fileStream, thumb);
				GameObject.Destroy (thumb);
			}

			// save annotation data
			string annotationFilePath = GetSessionFilePath (fileName);
			using (FileStream fileStream = new FileStream(annotationFilePath, FileMode.Create)) {
				sessionSerialization.WriteSessionAnnotation (fileStream, data);
			}

			SessionAnnotation sessionAnnotation = new SessionAnnotation (fileName);
			sessionAnnotation.Name = fileName;
			sessionAnnotation.AnnotatedScreenId = annotatedId;
		
			currentSession.Annotations.Add (sessionAnnotation);

			return fileName;
		}

		/// <summary>
		/// Lists *.mls entries in the sessions folder. A null result from the repository becomes an
		/// empty list, so callers can iterate without a null check.
		/// </summary>
		public IList<string> GetSessionIds () {
			var sessionIds = repository.GetResourceList (SessionPath, "*.mls");
			if (sessionIds == null) {
				sessionIds = new List<string> ();
			}
			return sessionIds;
		}

		public IList<string> GetSyncedSessionIds () {
			var syncedSessionIds = repository.GetResourceList (SyncedSessionPath, "*.mls");
			if (syncedSessionIds == null) {
				syncedSessionIds = new List<string> ();
			}
			return syncedSessionIds;
		}

		/**
		 * loads a file system object that contains all sessions in the repository
		 */
		public IPromise<FileSystemObject> LoadFileSystemObject() {
			// Loads every listed session, then after Promise.Sync over them builds a tree. The
			// tree has one root for the sessions folder, one folder node per session and one file
			// node per annotation's annotated screenshot.
			IList<string> sessionIds = GetSessionIds ();

			var sessionPromises = new List<IPromise<Session>> ();

			foreach (string sessionId in sessionIds) {
				IPromise<Session> sessionPromise = LoadSession (sessionId);
				sessionPromises.Add (sessionPromise);
			}

			return Promise
				.Sync (sessionPromises)
				.ThenP<FileSystemObject>((syncSet) => {
					var root = new FileSystemObject (SessionPath, SessionPath, FileSystemObject.FileSystemType.Root, null);
					foreach (var sessionPromise in sessionPromises) {
						Session session = sessionPromise.Data;
						var sessionPath = PathUtils.CombinePathForward(SessionPath, session.Id);
						var sessionFolder = new FileSystemObject (sessionPath, sessionPath, FileSystemObject.FileSystemType.Folder, root);
						if(root != null) {
							root.AddChild (sessionFolder);
						}
						foreach (var annotation in session.Annotations) {
							var annotatedScreenPath = PathUtils.CombinePathForward(sessionPath, annotation.AnnotatedScreenId);
							var file = new FileSystemObject (annotatedScreenPath, annotatedScreenPath, FileSystemObject.FileSystemType.File, sessionFolder);
							if(sessionFolder != null) {
								sessionFolder.AddChild (file);
							}
						}
					}
					return Promise.Resolved(root);
				});
		}

		/// <summary>
		/// Reads and deserializes synchronously, then wraps the result in an already resolved
		/// promise. sessionId is used as the path prefix exactly as given.
		/// </summary>
		public IPromise<Session> LoadSession(string sessionId) {
			var sessionFilePath = PathUtils.CombinePathForward(sessionId, SessionFileName);

			var sessionStream = repository.LoadStream(sessionFilePath);
			var session = sessionSerialization.ReadSession(sessionStream);

            return Promise.Resolved(session);
		}

		/// <summary>
		/// The entries file sits beside the session file, at browser/sessions/&lt;id&gt;/ followed
		/// by the file name stored in the session.
		/// </summary>
		public IPromise<SessionEntries> LoadSessionEntries (Session session) {
			var sessionPath = PathUtils.CombinePathForward(SessionPath, session.Id);
			var entriesFilePath = PathUtils.CombinePathForward(sessionPath, session.SessionEntriesId);

			var entriesStream = repository.LoadStream (entriesFilePath);
			var entries = sessionSerialization.ReadSessionEntries (entriesStream);

			return Promise.Resolved (entries);
		}

		public IPromise<AnnotationData> LoadAnnotation(Session session, string annotationId) {
			// Normalizes ids that arrive in longer forms before the repository path is built.
			annotationId = PrepareAnnotationId (annotationId);

			string sessionPath = PathUtils.CombinePathForward(SessionPath, session.Id);
			string annotationDataFilePath = PathUtils.CombinePathForward (sessionPath, annotationId);

			// load annotation data file
			var annotationDataStream = repository.LoadStream(annotationDataFilePath);
			var sessionAnnotationData = sessionSerialization.ReadSessionAnnotation (annotationDataStream);
			AnnotationData annotationData = sessionAnnotationData.AnnotationData;

			// The two texture loads are started independently, and their callbacks put the images
			// into annotationData. The returned promise resolves with that object only after
			// Promise.Sync over both loads.
			IPromise<Texture> loadScreenshotPromise = LoadTexture (sessionPath, sessionAnnotationData.ScreenshotId);
			loadScreenshotPromise.OnResolved ((t) => {
				annotationData.OriginalScreenshot = t as Texture2D;
			});

			IPromise<Texture> loadAnnotatedScreenshot = LoadTexture (sessionPath, sessionAnnotationData.AnnotatedScreenId);
			loadAnnotatedScreenshot.OnResolved ((t) => {
				annotationData.AnnotatedScreenshot = t as Texture2D;
			});

			return Promise.Sync (loadScreenshotPromise, loadAnnotatedScreenshot)
				.ThenP<AnnotationData>((s) => {
					return Promise.Resolved(annotationData);
			});
		}

		private void SendToLivestream(SessionEntry sessionEntry) {
		}

		/// <summary>
		/// Encodes to PNG and copies the bytes into the caller's stream; the caller opens and
		/// disposes the target stream.
		/// </summary>
		private void SaveTexture(Stream stream, Texture2D texture) {
			byte[] bytes = texture.EncodeToPNG();
			using (MemoryStream memoryStream = new MemoryStream (bytes)) {
				memoryStream.CopyTo (stream);
			}
		}

		private IPromise<Texture> LoadTexture(string sessionPath, string textureId) {
			string filePath = PathUtils.CombinePathForward(sessionPath, textureId);
			return repository.LoadTexture(filePath);
		}

		/// <summary>
		/// Creates any missing folders for nested ids such as annotation/0/..., so callers can open
		/// the returned path directly.
		/// </summary>
		private string GetSessionFilePath(string fileId) {
			var filePath = PathUtils.CombinePathForward (this.tempSessionPath, fileId);
			Directory.CreateDirectory (Path.GetDirectoryName(filePath));
			return filePath;
		}

		/// <summary>
		/// Uses a 24-hour clock with zero-padded fields, so ids built from it sort in time order.
		/// </summary>
		private string FormatDateTime(DateTime dateTime) {
			return string.Format("{0:yyyy-MM-dd_HH-mm-ss}", dateTime);
		}

		// backward client compatibility brute force solution:
		// annotationId from session delivery is like: 
		// "session_2018-11-08_20-19-15.mls/annotation/0/annotation_data.xml?type=annotation&screenId=annotation/0/annotated_screenshot.png"
		// it has to be something like "annotation/0/annotation_data.xml"
		private string PrepareAnnotationId(string annotationId) {
			// Strips everything up to and including ".mls/", then any query after "?", then the
			// last path segment, and appends the data file name. For
			// "x.mls/annotation/2/annotation_data.xml?type=a" this gives
			// "annotation/2/annotation_data.xml", then "annotation/2", then
			// "annotation/2/annotation_data" plus the extension. A bare "annotation/2" would lose
			// its last segment. Matches at position 0 are ignored because each check needs pos >
			// 0.
			int pos = annotationId.IndexOf (".mls/");
			if (pos > 0) {
				annotationId = annotationId.Remove(0, pos + 5);
			}
			pos = annotationId.IndexOf ("?");
			if (pos > 0) {
				annotationId = annotationId.Remove(pos);
			}
			pos = annotationId.LastIndexOf ("/");
			if (pos > 0) {
				annotationId = annotationId.Substring (0, pos);
			}
			return PathUtils.CombinePathForward(annotationId, AnnotationDataName + sessionSerialization.FileExtension);
		}

	}
}
