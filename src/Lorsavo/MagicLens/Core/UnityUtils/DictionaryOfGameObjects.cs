using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    /// <summary>
    /// A serializable map from names to game objects, kept as two parallel lists.
    /// </summary>
    [Serializable]
    public class DictionaryOfGameObjects
    {
        [SerializeField]
        private List<string> keys = new List<string>();

        [SerializeField]
        private List<GameObject> values = new List<GameObject>();

        public bool ContainsKey(string key)
        {
            return keys.Contains(key);
        }

        public bool TryGetValue(string key, out GameObject value)
        {
            int index = keys.IndexOf(key);
            value = index >= 0 ? values[index] : null;
            return index >= 0;
        }
    }
}
