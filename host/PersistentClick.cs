using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace MagicLens.Host
{
    /// <summary>
    /// A click listener a prefab held (Button.onClick wired in the inspector to a public method without arguments):
    /// its target is a serialized reference, so a copy of the prefab calls the copy's target. The engine stand-in
    /// keeps runtime listeners only, which Instantiate does not copy.
    /// </summary>
    public class PersistentClick : MonoBehaviour
    {
        [SerializeField]
        private MonoBehaviour target;

        [SerializeField]
        private string method;

        /// <summary>Wires the button's clicks to target.method().</summary>
        public static void Add(Button button, MonoBehaviour target, string method)
        {
            PersistentClick click = button.gameObject.AddComponent<PersistentClick>();
            click.target = target;
            click.method = method;
        }

        private void Awake()
        {
            // The lambda reads target and method at click time, so Awake running inside
            // AddComponent before Add sets them does no harm. The method must be public, instance
            // and parameterless; otherwise GetMethod yields null and the click throws.
            GetComponent<Button>().onClick.AddListener(() => target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public).Invoke(target, null));
        }
    }
}
