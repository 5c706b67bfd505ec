// Stand-in for the Unity engine (UnityEngine.Networking.UploadHandlerRaw): sends the bytes as given.
namespace UnityEngine.Networking
{
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}
