using System;
using System.Collections;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils.GameObjectFactory
{
    /// <summary>
    /// Instantiates its prefabs as children of its object, one per frame, and then raises
    /// <see cref="InstantiationFinishedEvent"/>.
    /// </summary>
    public class GameObjectFactory : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] prefabs = new GameObject[0];

        public event EventHandler InstantiationFinishedEvent;

        private IEnumerator Start()
        {
            foreach (GameObject prefab in prefabs)
            {
                Instantiate(prefab, transform);
                yield return null;
            }

            EventHandler handler = InstantiationFinishedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
