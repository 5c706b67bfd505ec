// Stand-in for the Unity engine (UnityEngine.AnimationEvent): a named function called at a time of a clip, while
// it plays, on every MonoBehaviour of the animated object that has it (with no parameter, or the float, int,
// string, object or the event itself as its parameter's type asks).
using System;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = "";

        public float time { get; set; }

        public float floatParameter { get; set; }

        public int intParameter { get; set; }

        public string stringParameter { get; set; } = "";

        public Object objectReferenceParameter { get; set; }

        internal void Fire(GameObject target)
        {
            bool received = false;
            foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = Find(behaviour.GetType());
                if (method == null)
                {
                    continue;
                }
                received = true;
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = parameters.Length == 0 ? new object[0] : new[] { Argument(parameters[0].ParameterType) };
                EngineHost.Call(() =>
                {
                    try
                    {
                        method.Invoke(behaviour, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw e.InnerException;
                    }
                });
            }
            if (!received)
            {
                Debug.LogError("AnimationEvent '" + functionName + "' on animation '" + target.name + "' has no receiver! Are you missing a component?");
            }
        }

        private MethodInfo Find(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == functionName && method.GetParameters().Length <= 1)
                    {
                        return method;
                    }
                }
            }
            return null;
        }

        private object Argument(Type type)
        {
            if (type == typeof(float)) return floatParameter;
            if (type == typeof(int)) return intParameter;
            if (type == typeof(string)) return stringParameter;
            if (type == typeof(AnimationEvent)) return this;
            return objectReferenceParameter;
        }
    }
}
