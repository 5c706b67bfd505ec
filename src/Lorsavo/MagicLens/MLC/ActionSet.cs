/*
 * Serializable named group of action configurations. The MonoBehaviour holds a public list of
 * these so the sets can be edited in the Unity inspector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    [System.Serializable]
    public class ActionSet
    {
        public string Id;
        public List<ActionConfigBehaviour> ActionConfigurations;
    }

    public class ActionSetBehaviour : MonoBehaviour
    {
        public List<ActionSet> ActionSets;
    }
}
