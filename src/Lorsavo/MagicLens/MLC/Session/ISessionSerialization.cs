/*
 * Session file format that names its file extension and writes or reads four record kinds over
 * caller-supplied streams: the session, its entries, an annotation and a shared screenshot. Each
 * kind has a paired write and read using the same type.
 */
using System.IO;

namespace Lorsavo.MagicLens.MLC.Session
{
    /// <summary>
    /// Defines an interface for serialization of session files.
    /// </summary>
    public interface ISessionSerialization
    {
        string FileExtension { get; }

        void WriteSession(Stream stream, Session session);

        void WriteSessionEntries(Stream stream, SessionEntries sessionEntries);

        void WriteSessionAnnotation(Stream stream, SessionAnnotationData sessionAnnotation);

        void WriteSessionSharedScreenshot(Stream stream, SessionSharedScreenshot sessionScreenshot);

        Session ReadSession(Stream stream);

        SessionEntries ReadSessionEntries(Stream stream);

        SessionAnnotationData ReadSessionAnnotation(Stream stream);

        SessionSharedScreenshot ReadSessionSharedScreenshot(Stream stream);
    }
}
