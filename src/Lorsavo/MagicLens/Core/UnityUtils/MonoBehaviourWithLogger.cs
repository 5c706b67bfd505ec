using Lorsavo.MagicLens.Core.Logger;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    /// <summary>
    /// A behaviour with a logger named after its concrete class.
    /// </summary>
    public abstract class MonoBehaviourWithLogger : MonoBehaviour
    {
        private ILogger log;

        protected ILogger Log
        {
            get
            {
                if (log == null)
                {
                    log = LoggerFactory.GetLogger(GetType());
                }
                return log;
            }
        }
    }
}
