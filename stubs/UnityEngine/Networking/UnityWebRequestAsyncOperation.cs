// Stand-in for the Unity engine (UnityEngine.Networking.UnityWebRequestAsyncOperation): done when its request's
// response is in place; completed fires then.
using System;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; private set; }

        public event Action<AsyncOperation> completed;

        public override float progress
        {
            get { return webRequest.downloadProgress; }
        }

        internal void Finish()
        {
            Complete();
            Action<AsyncOperation> handler = completed;
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
