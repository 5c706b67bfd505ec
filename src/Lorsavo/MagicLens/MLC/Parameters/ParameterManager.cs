/*
 * Merges parameters from the app, from the active view's scene and from the active view, plus any
 * overrides, into one table keyed by the hash of each parameter id, and reports changes. The
 * constructor subscribes to the scene manager's view and scene changes, and each of them rebuilds
 * the table through UpdateParameters. A rebuild fills a scratch dictionary and compares it with
 * the current one, raising a per-id event for every added, changed or removed entry. It then swaps
 * the two and raises ParametersChangedEvent once if anything changed. Setting an override writes
 * straight into the current table without a rebuild, while removing one triggers a full rebuild.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Logger;

namespace Lorsavo.MagicLens.MLC.Parameters
{
    public class ParameterManager
    {
        /// <summary>
        /// Per-id change notifier; in UpdateParameters a null old parameter means the id was added
        /// and a null new parameter means it was removed.
        /// </summary>
        public class ParameterEvent
        {
            public event EventHandler<ParameterChangedEventArgs> ParameterChangedEvent;
            public void OnParameterChanged(IParameter oldParam, IParameter newParam)
            {
                if (ParameterChangedEvent != null)
                {
                    ParameterChangedEvent.Invoke(this, new ParameterChangedEventArgs(oldParam, newParam));
                }
            }
        }

        /// <summary>
        /// Raised once after a rebuild with at least one change, and after every
        /// SetOverrideParameter call.
        /// </summary>
        public event EventHandler ParametersChangedEvent;

        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private SceneManager sceneManager;
        private MagicLensApp magicLensApp;

        private Dictionary<int, IParameter> parameters;
        /// <summary>
        /// Scratch table for each rebuild, swapped with parameters afterwards so the same two
        /// dictionaries are reused.
        /// </summary>
        private Dictionary<int, IParameter> parametersCache;
        private Dictionary<int, ParameterEvent> parameterEvents;
        /// <summary>
        /// Overrides kept across rebuilds; they are copied in last, so they win over app, scene and
        /// view values with the same hash.
        /// </summary>
        private Dictionary<int, IParameter> overrideParameters;

        public ParameterManager(SceneManager sceneManager, MagicLensApp app)
        {
            this.sceneManager = sceneManager;
            this.magicLensApp = app;
            parameters = new Dictionary<int, IParameter>();
            parametersCache = new Dictionary<int, IParameter>();
            parameterEvents = new Dictionary<int, ParameterEvent>();
            overrideParameters = new Dictionary<int, IParameter>();

            sceneManager.ViewChangedEvent += HandleViewChanged;
            sceneManager.SceneChangedEvent += HandleSceneChanged;

            // Initial build; no handler can be attached yet, so the events it raises reach nobody.
            UpdateParameters();
        }

        public IParameter this[string id]
        {
            get { return this[ParameterIdToHash(id)]; }
        }

        public IParameter this[int id]
        {
            get
            {
                IParameter p;
                // Yields null when no parameter has this hash.
                parameters.TryGetValue(id, out p);
                return p;
            }
        }

        public T GetValue<T>(int idHash)
        {
            // Unlike the indexer, an unknown id throws KeyNotFoundException, and a stored value
            // that is not a T makes the cast throw.
            return (T)parameters[idHash].Value;
        }

        public T GetValue<T>(string id)
        {
            return GetValue<T>(ParameterIdToHash(id));
        }
        
        public ParameterEvent GetEvent(string id)
        {
            return GetEvent(ParameterIdToHash(id));
        }

        public ParameterEvent GetEvent(int id)
        {
            ParameterEvent evt;

            // Created on first request and never removed, so a listener can subscribe before the
            // parameter exists and stays attached across rebuilds.
            if (!parameterEvents.TryGetValue(id, out evt))
            {
                evt = new ParameterEvent();
                parameterEvents[id] = evt;
            }

            return evt;
        }

        public void SetOverrideParameter<T>(string id, T value)
        {
            int idHash = ParameterIdToHash(id);
            IParameter oldParam;
            // oldParam stays null for a new id; both the per-id event and ParametersChangedEvent
            // fire even if the value is unchanged.
            parameters.TryGetValue(idHash, out oldParam);
            IParameter newParam = ParameterFactory.CreateParameter(id, value);
            parameters[idHash] = newParam;
            overrideParameters[idHash] = newParam;
            GetEvent(idHash).OnParameterChanged(oldParam, newParam);
            OnParametersChanged();
        }

        public void RemoveOverrideParameter(string id)
        {
            int idHash = ParameterIdToHash(id);

            // Only an existing override needs a rebuild, which restores the app, scene or view
            // value, or reports the id as removed if none of them has it.
            if (overrideParameters.ContainsKey(idHash))
            {
                overrideParameters.Remove(idHash);
                UpdateParameters();
            }
        }
        
        private void HandleSceneChanged(object sender, SceneChangedEventArgs e)
        {
            UpdateParameters();
        }

        private void HandleViewChanged(object sender, ViewChangedEventArgs e)
        {
            UpdateParameters();
        }

        private void AddParameters(Dictionary<int, IParameter> dict, EntityCollection<IParameter> entityCollection)
        {
            foreach (IParameter p in entityCollection)
            {
                // Entries are keyed by the id's hash, so a later source with the same id replaces
                // an earlier one.
                int idHash = ParameterIdToHash(p.Id);
                dict[idHash] = p;
            }
        }

        private void UpdateParameters()
        {
            int changes = 0;

            parametersCache.Clear();
            // Sources go in as app, then scene, then view, so for the same id the view's parameter
            // replaces the scene's, which replaces the app's.
            AddParameters(parametersCache, magicLensApp.Parameters);
            View activeView = sceneManager.ActiveView;
            if (activeView != null)
            {
                AddParameters(parametersCache, activeView.Scene.Parameters);
                AddParameters(parametersCache, activeView.Parameters);
            }

            //add override parameters
            foreach(KeyValuePair<int, IParameter> kv in overrideParameters)
            {
                parametersCache[kv.Key] = kv.Value;
            }

            //we only need to loop through the new collection, because the old one isn't interesting anymore if nothing has changed for a parameter
            foreach (KeyValuePair<int, IParameter> kv in parametersCache)
            {
                IParameter paramOld;
                if (parameters.TryGetValue(kv.Key, out paramOld))
                {
                    // On a type change no event fires, yet the new parameter still becomes current
                    // when the tables are swapped.
                    if (paramOld.GetType() != kv.Value.GetType())
                    {
                        Log.ErrorFormat("Parameter {0} type missmatch! Changed from {1} to {2}", paramOld.Id, paramOld.GetType(), kv.Value.GetType());
                        continue;
                    }
                    
                    // Values are compared with Equals, so a different instance holding an equal
                    // value raises nothing.
                    if(!paramOld.Value.Equals(kv.Value.Value))
                    { 
                        GetEvent(kv.Key).OnParameterChanged(paramOld, kv.Value);
                        ++changes;
                    }
                }
                else
                {
                    GetEvent(kv.Key).OnParameterChanged(null, kv.Value);
                    ++changes;
                }
            }

            //check for removed parameters
            foreach (KeyValuePair<int, IParameter> kv in parameters)
            {
                if (!parametersCache.ContainsKey(kv.Key))
                {
                    GetEvent(kv.Key).OnParameterChanged(kv.Value, null);
                    ++changes;
                }
            }

            //swap caches
            Dictionary<int, IParameter> parametersHelper = parameters;
            // The old table becomes the next rebuild's scratch and is cleared at its start.
            parameters = parametersCache;
            parametersCache = parametersHelper;

            if (changes > 0)
            {
                OnParametersChanged();
            }
        }

        private void OnParametersChanged()
        {
            EventHandler handler = ParametersChangedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }            
        }
        
        /// <summary>
        /// string.GetHashCode is not guaranteed stable across processes or runtimes, so these keys
        /// only hold in memory; a null id throws.
        /// </summary>
        public static int ParameterIdToHash(string id)
        {
            return id.GetHashCode();
        }
    }
}
