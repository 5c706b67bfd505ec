// Stand-in for the Unity engine (UnityEngine.Behaviour): headless; a component that can be enabled. Keeps the
// lifecycle state (awoken, enabled-called, started) and calls the Engine* hooks the player loop drives;
// MonoBehaviour maps them to script messages, other engine parts may override them.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool enabledValue = true;
        internal bool awoken;
        internal bool enableCalled;
        internal bool started;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                enabledValue = value;
                if (value)
                {
                    EnableIfLive();
                }
                else if (enableCalled)
                {
                    enableCalled = false;
                    EngineDisable();
                }
            }
        }

        /// <summary>True between OnEnable and OnDisable, as in Unity.</summary>
        public bool isActiveAndEnabled
        {
            get { return enableCalled; }
        }

        internal override void EngineActivate()
        {
            if (!awoken)
            {
                awoken = true;
                EngineAwake();
            }
            EnableIfLive();
        }

        private void EnableIfLive()
        {
            if (awoken && enabledValue && !enableCalled && !destroyed && gameObject.IsLive)
            {
                enableCalled = true;
                EngineEnable();
            }
        }

        internal override void EngineDeactivate()
        {
            if (enableCalled)
            {
                enableCalled = false;
                EngineDisable();
            }
        }

        internal override void EngineDestroy()
        {
            EngineDeactivate();
            if (awoken)
            {
                EngineOnDestroy();
            }
            EngineHost.behaviours.Remove(this);
        }

        /// <summary>Field copy for Instantiate (the enabled state is not a serialized field).</summary>
        internal void CopyEnabled(Behaviour original)
        {
            enabledValue = original.enabledValue;
        }

        #region Hooks (no-ops here)

        internal virtual void EngineAwake()
        {
        }

        internal virtual void EngineEnable()
        {
        }

        internal virtual void EngineStart()
        {
        }

        internal virtual void EngineUpdate()
        {
        }

        internal virtual void EngineLateUpdate()
        {
        }

        internal virtual void EngineDisable()
        {
        }

        internal virtual void EngineOnDestroy()
        {
        }

        #endregion
    }
}
