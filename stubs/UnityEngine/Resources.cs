// Stand-in for the Unity engine (UnityEngine.Resources): Load gives the objects the host registered by path
// (EngineHost.AddResource); UnloadUnusedAssets completes at once.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            Object found;
            return registered.TryGetValue(path, out found) ? found : null;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object found = Load(path);
            return systemTypeInstance.IsInstanceOfType(found) ? found : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }
}
