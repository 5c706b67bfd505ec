/*
 * Logs the object's name at Awake, Start, OnEnable and OnDisable, so the order in which Unity
 * calls these lifecycle methods can be seen.
 */
using Lorsavo.MagicLens.Core.UnityUtils;

namespace Lorsavo.MagicLens.Project
{
    public class LogCalls : MonoBehaviourWithLogger
    {
        void Awake () {
            Log.Debug(gameObject.name + " Awake");
        }

        void Start () {
            Log.Debug(gameObject.name  + " Start");
        }

        void OnEnable () {
            Log.Debug(gameObject.name + " OnEnable");
        }

        void OnDisable () {
            Log.Debug(gameObject.name + " OnDisable");
        }
    }
}
