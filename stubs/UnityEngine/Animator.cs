// Stand-in for the Unity engine (UnityEngine.Animator): headless; no controller runs, the parameters set are kept
// (a trigger stays set until ResetTrigger).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { return Get(name, false); }

        public void SetFloat(string name, float value) { parameters[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }

        public void SetInteger(string name, int value) { parameters[name] = value; }
        public int GetInteger(string name) { return Get(name, 0); }

        public void SetTrigger(string name) { parameters[name] = true; }
        public void ResetTrigger(string name) { parameters[name] = false; }

        private T Get<T>(string name, T fallback)
        {
            object value;
            return parameters.TryGetValue(name, out value) && value is T ? (T)value : fallback;
        }
    }
}
