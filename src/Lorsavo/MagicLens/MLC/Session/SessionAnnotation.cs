using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Session
{
    /// <summary>
    /// An annotation saved in a session: its data file and its annotated screenshot, both inside the session.
    /// </summary>
    [Serializable]
    public class SessionAnnotation
    {
        [SerializeField] private string id;
        [SerializeField] private string name;
        [SerializeField] private string annotatedScreenId;

        public SessionAnnotation(string id)
        {
            this.id = id;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string AnnotatedScreenId
        {
            get { return annotatedScreenId; }
            set { annotatedScreenId = value; }
        }
    }
}
