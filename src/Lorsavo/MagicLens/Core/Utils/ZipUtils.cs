using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Lorsavo.MagicLens.Core.Utils
{
    public static class ZipUtils
    {
        /// <summary>
        /// Writes a zip archive of the directory and everything under it to the stream, which stays open.
        /// Entry names are relative to the directory.
        /// </summary>
        public static void ZipFile(Stream output, string sourceDirectory)
        {
            new FastZip().CreateZip(output, sourceDirectory, true, (string)null, (string)null, true);
        }
    }
}
