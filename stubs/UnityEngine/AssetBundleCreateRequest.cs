// Stand-in for the Unity engine (UnityEngine.AssetBundleCreateRequest): the bundle is read at once, so the
// request is done when made (a coroutine yielding it resumes the next frame).
namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle)
        {
            assetBundle = bundle;
            Complete();
        }

        public AssetBundle assetBundle { get; private set; }
    }
}
