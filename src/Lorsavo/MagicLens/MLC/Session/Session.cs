using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Session
{
    /// <summary>
    /// A recorded session (a meeting): who recorded it, when it started, its notes and the files it holds
    /// (its entries, its annotations and the screenshots shared during it). Serialized with Unity's rules.
    /// </summary>
    [Serializable]
    public class Session
    {
        [SerializeField] private string id;
        [SerializeField] private string userNickname;
        [SerializeField] private string notes;
        [SerializeField] private long startTimestamp;
        [SerializeField] private string sessionEntriesId;
        [SerializeField] private string sessionDialogId;
        [SerializeField] private List<SessionSharedScreenshot> sharedScreenshots = new List<SessionSharedScreenshot>();
        [SerializeField] private List<SessionAnnotation> annotations = new List<SessionAnnotation>();

        public Session(string id)
        {
            this.id = id;
        }

        /// <summary>
        /// The session's file name, "session_&lt;UTC yyyy-MM-dd_HH-mm-ss&gt;.mls".
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string UserNickname
        {
            get { return userNickname; }
            set { userNickname = value; }
        }

        public string Notes
        {
            get { return notes; }
            set { notes = value; }
        }

        /// <summary>
        /// The UTC start time, kept as Unix milliseconds.
        /// </summary>
        public DateTime StartTimestamp
        {
            get { return startTimestamp.ConvertUnixMillisecondsToDate(); }
            set { startTimestamp = value.ConvertUTCDateToUnixMilliseconds(); }
        }

        /// <summary>
        /// The name of the entries file inside the session.
        /// </summary>
        public string SessionEntriesId
        {
            get { return sessionEntriesId; }
            set { sessionEntriesId = value; }
        }

        /// <summary>
        /// The name of the file inside the session that holds <see cref="SessionDialog"/>.
        /// </summary>
        public string SessionDialogId
        {
            get { return sessionDialogId; }
            set { sessionDialogId = value; }
        }

        /// <summary>
        /// What the session dialog gave for this session; saved in its own file, not in the session file.
        /// </summary>
        public string SessionDialog { get; set; }

        public List<SessionSharedScreenshot> SharedScreenshots
        {
            get { return sharedScreenshots; }
        }

        public List<SessionAnnotation> Annotations
        {
            get { return annotations; }
        }
    }
}
