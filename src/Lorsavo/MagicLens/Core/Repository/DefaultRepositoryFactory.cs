using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.Repository
{
    public class DefaultRepositoryFactory
    {
        /// <summary>
        /// The app's content: what deployment and user files wrote under the persistent data path (also where new
        /// content is written) over the content shipped in the streaming assets.
        /// </summary>
        public IRepository CreateMetaRepository(IUnityProvider unityProvider)
        {
            return new MetaRepository(unityProvider, Application.persistentDataPath, Application.streamingAssetsPath);
        }

        public RepositoryLocalizer CreateRepositoryLocalizer(IRepository repository)
        {
            return new RepositoryLocalizer(repository);
        }
    }
}
