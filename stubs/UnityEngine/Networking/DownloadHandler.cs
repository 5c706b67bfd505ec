// Stand-in for the Unity engine (UnityEngine.Networking.DownloadHandler): receives the response body when the
// request is done.
using System.Text;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler
    {
        public bool isDone { get; private set; }

        public byte[] data { get; private set; }

        public string text
        {
            get { return data == null ? null : Encoding.UTF8.GetString(data); }
        }

        internal void Receive(byte[] body)
        {
            data = body;
            isDone = true;
        }
    }
}
