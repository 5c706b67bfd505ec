using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Session
{
    /// <summary>
    /// One logged action of a session: what was shown or hidden (its type name and id) and when (UTC Unix
    /// milliseconds).
    /// </summary>
    [Serializable]
    public class SessionEntry
    {
        [SerializeField] private string sessionId;
        [SerializeField] private string entryType;
        [SerializeField] private string id;
        [SerializeField] private ActionType actionType;
        [SerializeField] private long timestamp;

        public SessionEntry(string sessionId, string entryType, string id, ActionType actionType)
        {
            this.sessionId = sessionId;
            this.entryType = entryType;
            this.id = id;
            this.actionType = actionType;
            this.timestamp = DateTime.UtcNow.ConvertUTCDateToUnixMilliseconds();
        }

        public string SessionId
        {
            get { return sessionId; }
            set { sessionId = value; }
        }

        /// <summary>
        /// An entry for an action on an entity; its type is the entity's class name.
        /// </summary>
        public static SessionEntry Create(string sessionId, IEntity entity, ActionType actionType)
        {
            return new SessionEntry(sessionId, entity.GetType().Name, entity.Id, actionType);
        }
    }
}
