// Stand-in for the Unity engine (UnityEngine.Animator): headless; no controller runs, the parameters set are kept
// (a trigger stays set until ResetTrigger). What the controller's states show is given by the scene: an object bound
// to a bool parameter is active while the parameter is true, as a state's clip keying its active flag would make it.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        [SerializeField]
        private List<string> shownParameters = new List<string>();

        [SerializeField]
        private List<GameObject> shownObjects = new List<GameObject>();

        /// <summary>For the host scene (no Unity counterpart): the object is active while the bool parameter is true.</summary>
        public void ShowWhile(string parameter, GameObject shown)
        {
            shownParameters.Add(parameter);
            shownObjects.Add(shown);
        }

        public void SetBool(string name, bool value)
        {
            parameters[name] = value;
            for (int i = 0; i < shownParameters.Count; i++)
            {
                if (shownParameters[i] == name)
                {
                    shownObjects[i].SetActive(value);
                }
            }
        }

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
