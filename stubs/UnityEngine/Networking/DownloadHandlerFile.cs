// Stand-in for the Unity engine (UnityEngine.Networking.DownloadHandlerFile): writes the body to a file; its data
// and text are not kept, as in Unity.
using System.IO;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;

        public DownloadHandlerFile(string path)
        {
            this.path = path;
        }

        public bool removeFileOnAbort { get; set; }

        public override byte[] data
        {
            get { return null; }
        }

        internal override void Receive(byte[] body)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllBytes(path, body);
            base.Receive(null);
        }
    }
}
