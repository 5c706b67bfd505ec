using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Session
{
    /// <summary>
    /// The log of a session: its entries in the order they were logged.
    /// </summary>
    [Serializable]
    public class SessionEntries
    {
        [SerializeField] private string id;
        [SerializeField] private List<SessionEntry> entries = new List<SessionEntry>();

        public SessionEntries(string id)
        {
            this.id = id;
        }

        /// <summary>
        /// The id of the session the entries belong to.
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public IList<SessionEntry> Entries
        {
            get { return entries; }
        }

        public void Add(SessionEntry sessionEntry)
        {
            entries.Add(sessionEntry);
        }
    }
}
