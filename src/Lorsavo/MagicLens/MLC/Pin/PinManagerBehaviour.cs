/*
 * Inspector settings for PinManager: the pin template, exposed as IPinBehaviour (null without that
 * interface), and the lookup texture size.
 */
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Pin
{
    public class PinManagerBehaviour : MonoBehaviour
    {
        [SerializeField] private MonoBehaviour pinBehaviour;
        [SerializeField] private int lookUpTextureSize;

        public IPinBehaviour PinBehaviour { get { return pinBehaviour as IPinBehaviour; } }
        public int LookUpMapSize { get { return lookUpTextureSize; } }

    }
}
