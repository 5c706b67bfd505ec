using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Session.Json
{
    /// <summary>
    /// JSON of arrays, which Unity's serializer cannot write at the top level: the array is written as
    /// {"Items":[...]}.
    /// </summary>
    public static class JsonHelper
    {
        public static string ToJson<T>(T[] array, bool prettyPrint)
        {
            Wrapper<T> wrapper = new Wrapper<T>();
            wrapper.Items = array;
            return JsonUtility.ToJson(wrapper, prettyPrint);
        }

        [Serializable]
        private class Wrapper<T>
        {
            public T[] Items;
        }
    }
}
