using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.MLC.Annotation;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.Repository;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Session
{
    public interface ISessionManager
    {
        Session CurrentSession { get; }

        void StartSession(MagicLensApp magicLensApp);

        void SetCreatedAtTimestamp(long timestamp);

        void SaveSession();

        void LogEntry(SessionEntry sessionEntry);

        void LogEntry(IEntity entity, ActionType actionType);

        /// <summary>
        /// Persists the passed <see cref="AnnotationData"/> as session annotation in the current session.
        /// </summary>
        /// <param name="annotation">The annotation data to persist.</param>
        /// <remarks>The Annotation data will be serialized by <see cref="ISessionManager"/>, therefore all needed info for restoring the annotation should be passed via <see cref="AnnotationData"/>.</remarks>
        /// <returns>The annotation id.</returns>
        string SaveAnnotation(AnnotationData annotation);

        /// <summary>
        /// Takes the path of an existing screenshot file rather than image data.
        /// </summary>
        void SaveSharedScreenshot(string sourceScreenshotFilePath);

        IList<string> GetSessionIds();

        /// <summary>
        /// The synced ids are a separate list from all session ids.
        /// </summary>
        IList<string> GetSyncedSessionIds();

        IPromise<FileSystemObject> LoadFileSystemObject();

        IPromise<Session> LoadSession(string id);

        /// <summary>
        /// Loading happens in two steps: LoadSession returns the session that the entry and
        /// annotation loaders then need.
        /// </summary>
        IPromise<SessionEntries> LoadSessionEntries(Session session);

        IPromise<AnnotationData> LoadAnnotation(Session session, string annotationId);
    }
}
