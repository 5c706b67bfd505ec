/*
 * Loads an asset bundle by resource id in Awake and places an instance of its first asset under
 * this object. Setting isUpdate repeats the load once and disposes the result right away.
 */
using UnityEngine;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.Async;

public class TestAssetBundle : MonoBehaviour
{

    [SerializeField]
    string resourceId;

    AssetBundle assetBundle;
    [Inject] protected IRepository repository;

    public bool isUpdate = false;
    void Awake()
    {
        IoCContainer.Instance.BuildUp(this);

        Debug.Log("LoadAssetBundle: " + resourceId);
        repository.LoadAssetBundle(resourceId)
            .OnResolved(delegate (AssetBundleResource assetBundle)
        {
            Debug.Log("LoadAssetBundle-1");
            var go = (GameObject)GameObject.Instantiate(assetBundle.GetFirstAsset());
            assetBundle.Dispose();
            // SetParent with false keeps the instance's local position, rotation and scale as
            // authored.
            go.transform.SetParent(this.transform, false);
        });
    }

    void Update()
    {
        if (isUpdate)
        {
            // The flag is cleared first, so setting it once triggers exactly one reload.
            isUpdate = false;
            Resources.UnloadUnusedAssets();
            Debug.Log("Load");
            repository.LoadAssetBundle(resourceId)
             .OnResolved(delegate (AssetBundleResource assetBundle)
             {
                 assetBundle.Dispose();
             });
        }
    }
}
