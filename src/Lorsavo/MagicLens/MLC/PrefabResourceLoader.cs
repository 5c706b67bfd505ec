/*
 * Looks up prefabs by resource id in a dictionary filled in the Unity inspector. ModelManager uses
 * it to decide whether a model comes from a prefab and to fetch that prefab.
 */
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
	public class PrefabResourceLoader : MonoBehaviourWithLogger
	{
		#region Serialized Unity Fields

		[SerializeField]
		private DictionaryOfGameObjects prefabResources;

		#endregion

		#region Public Methods

		public bool HasPrefabObject(string resourceId)
		{
			return prefabResources.ContainsKey(resourceId);
		}

		public GameObject LoadPrefabObject(string resourceId)
		{
			GameObject prefab;
			if (prefabResources.TryGetValue(resourceId, out prefab))
			{
				return prefab;
			}

			return null;
		}

		#endregion
	}
}
