/*
 * Implements the session file format as JSON. Each public Write method passes its object to one
 * private Write, which serializes it pretty-printed with JsonUtility. Each Read method goes
 * through a generic Read, which parses the whole stream into the requested type. Writing leaves
 * the stream open for the caller, but reading disposes it, so a stream cannot be used again after
 * it is passed to a Read method.
 */
using System.IO;
using System.Text;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Session.Json
{
    /// <summary>
    /// Writes and reads the files of a session as JSON, with Unity's serialization rules.
    /// </summary>
    public class JsonSessionSerialization : ISessionSerialization
    {
        public string FileExtension
        {
            get { return ".json"; }
        }

        public void WriteSession(Stream stream, Session session)
        {
            Write(stream, session);
        }

        public void WriteSessionEntries(Stream stream, SessionEntries sessionEntries)
        {
            Write(stream, sessionEntries);
        }

        public void WriteSessionAnnotation(Stream stream, SessionAnnotationData sessionAnnotation)
        {
            Write(stream, sessionAnnotation);
        }

        public void WriteSessionSharedScreenshot(Stream stream, SessionSharedScreenshot sessionScreenshot)
        {
            Write(stream, sessionScreenshot);
        }

        public Session ReadSession(Stream stream)
        {
            return Read<Session>(stream);
        }

        public SessionEntries ReadSessionEntries(Stream stream)
        {
            return Read<SessionEntries>(stream);
        }

        public SessionAnnotationData ReadSessionAnnotation(Stream stream)
        {
            return Read<SessionAnnotationData>(stream);
        }

        public SessionSharedScreenshot ReadSessionSharedScreenshot(Stream stream)
        {
            return Read<SessionSharedScreenshot>(stream);
        }

        /// <summary>
        /// Writes UTF-8 JSON; the stream stays open.
        /// </summary>
        private static void Write(Stream stream, object value)
        {
            // JsonUtility writes public fields and SerializeField fields, not properties.
            // Session.SessionDialog, an auto-property, is therefore left out of the session file.
            byte[] bytes = Encoding.UTF8.GetBytes(JsonUtility.ToJson(value, true));
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads the stream to its end and closes it.
        /// </summary>
        private static T Read<T>(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return JsonUtility.FromJson<T>(reader.ReadToEnd());
            }
        }
    }
}
