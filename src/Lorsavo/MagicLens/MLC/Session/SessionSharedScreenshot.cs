using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Session
{
    /// <summary>
    /// A screenshot shared during a session, kept as an image file inside the session.
    /// </summary>
    [Serializable]
    public class SessionSharedScreenshot
    {
        [SerializeField] private string screenshotId;

        public SessionSharedScreenshot(string screenshotId)
        {
            this.screenshotId = screenshotId;
        }
    }
}
