// Stand-in for the Unity engine (UnityEngine.Networking.UploadHandler): the request body and its content type.
namespace UnityEngine.Networking
{
    public abstract class UploadHandler
    {
        public byte[] data { get; protected set; }

        public string contentType { get; set; }
    }
}
