/*
 * Records a session through SessionManager with two log entries, an annotation and a shared
 * screenshot, saves it, then reads every part back and compares it with what was recorded. The
 * constructor points the engine host's data paths into a fresh temporary folder, and Dispose
 * resets the host and deletes that folder, so each test instance works on its own files. Loading
 * returns promises, which Resolve turns into values by running the engine until they resolve.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.MLC.Annotation;
using Lorsavo.MagicLens.MLC.Session;
using Lorsavo.MagicLens.MLC.Session.Json;
using UnityEngine;
using Xunit;

namespace MagicLens.Tests
{
    // A recorded session is zipped into browser/sessions/<id>.mls and read back from inside the package.
    public class SessionSerializationTests : IDisposable
    {
        /// <summary>
        /// Empty component used only to give UnityProvider.Create a MonoBehaviour on a new
        /// GameObject.
        /// </summary>
        private class Setup : MonoBehaviour
        {
        }

        /// <summary>
        /// The GUID in "N" format makes the folder name unique per test instance, so runs never
        /// share a package directory.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ml-session-" + Guid.NewGuid().ToString("N"));

        public SessionSerializationTests()
        {
            EngineHost.Reset();
            // Streaming, persistent and cache paths all lie under folder, which Dispose deletes
            // recursively.
            EngineHost.SetDataPaths(Path.Combine(folder, "streaming"), Path.Combine(folder, "persistent"), Path.Combine(folder, "cache"));
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ASessionWithEntriesAnAnnotationAndASharedScreenshotSurvivesItsMlsPackage()
        {
            IUnityProvider unityProvider = UnityProvider.Create(new GameObject("Setup").AddComponent<Setup>());
            IRepository repository = new DefaultRepositoryFactory().CreateMetaRepository(unityProvider);
            var sessionManager = new SessionManager(repository, new JsonSessionSerialization());
            var app = new MagicLensApp(2);
            app.UserNickname = "anna";

            sessionManager.StartSession(app);
            // Show and then Hide on the same page; the second entry is later expected to serialize
            // with actionType 1.
            sessionManager.LogEntry(new SlideshowPage("guide 2"), ActionType.Show);
            sessionManager.LogEntry(new SlideshowPage("guide 2"), ActionType.Hide);
            var annotation = new AnnotationData
            {
                OriginalScreenshot = new Texture2D(8, 4),
                AnnotatedScreenshot = new Texture2D(8, 4),
                Lines = new List<AnnotationLine> { new AnnotationLine(new List<Vector2> { new Vector2(1, 2), new Vector2(3, 4) }, Color.red) },
                TextBoxes = new List<TextBoxManager.TextBoxData> { new TextBoxManager.TextBoxData { text = "look", color = Color.blue, pos = new Vector2(5, 6) } }
            };
            sessionManager.SaveAnnotation(annotation);
            string shared = Path.Combine(folder, "shared.png");
            File.WriteAllBytes(shared, new Texture2D(2, 2).EncodeToPNG());
            sessionManager.SaveSharedScreenshot(shared);
            // Kept before SaveSession so that its JsonUtility form can be compared with the loaded
            // session.
            Session recorded = sessionManager.CurrentSession;
            sessionManager.SaveSession();
            // Set after SaveSession and escaped, yet the checks below expect the decoded text as
            // the loaded session's notes.
            app.MeetingNotes.Text = Uri.EscapeDataString("Next steps: ä & 'b'");
            sessionManager.StartSession(app);

            IList<string> ids = sessionManager.GetSessionIds();
            // Exactly one id: the recorded session's id under the browser/sessions/ prefix.
            Assert.Equal(new[] { "browser/sessions/" + recorded.Id }, ids);
            Session session = Resolve(sessionManager.LoadSession(ids[0]));
            Assert.Equal(JsonUtility.ToJson(recorded), JsonUtility.ToJson(session));
            Assert.Equal("anna", session.UserNickname);
            Assert.Equal("Next steps: ä & 'b'", session.Notes);
            Assert.Equal(recorded.StartTimestamp, session.StartTimestamp);
            Assert.Single(session.SharedScreenshots);

            SessionEntries entries = Resolve(sessionManager.LoadSessionEntries(session));
            Assert.Equal(2, entries.Entries.Count);
            Assert.Contains("\"entryType\":\"SlideshowPage\",\"id\":\"guide 2\",\"actionType\":1", JsonUtility.ToJson(entries.Entries[1]));

            // First child of the first child in the loaded file tree; its ResourceId is passed as
            // the annotation id.
            FileSystemObject file = Resolve(sessionManager.LoadFileSystemObject()).Children[0].Children[0];
            AnnotationData read = Resolve(sessionManager.LoadAnnotation(session, file.ResourceId));
            Assert.Equal(new[] { new Vector2(1, 2), new Vector2(3, 4) }, read.Lines[0].points);
            Assert.Equal(Color.red, read.Lines[0].color);
            Assert.Equal("look", read.TextBoxes[0].text);
            Assert.Equal(new Vector2(5, 6), read.TextBoxes[0].pos);
            Assert.Equal(8, read.OriginalScreenshot.width);
            Assert.Equal(4, read.AnnotatedScreenshot.height);
            // The annotation path with a query string appended; LoadAnnotation is expected to
            // return the same text box from it.
            string delivered = session.Id + "/annotation/0/annotation_data.json?type=annotation&screenId=annotation/0/annotated_screenshot.png";
            Assert.Equal("look", Resolve(sessionManager.LoadAnnotation(session, delivered)).TextBoxes[0].text);
        }

        /// <summary>
        /// Subscribes to the promise and steps the engine until the callback has fired, with 5 as
        /// RunUntil's limit. The assert fails the test if the promise never resolves; otherwise the
        /// resolved value is returned.
        /// </summary>
        private static T Resolve<T>(IPromise<T> promise)
        {
            bool resolved = false;
            T value = default(T);
            promise.OnResolved(data => { value = data; resolved = true; });
            Assert.True(EngineHost.RunUntil(() => resolved, 5));
            return value;
        }
    }
}
