/*
 * A session entry that also carries a slideshow page number.
 */
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using Lorsavo.MagicLens.Core.Utils;
using Lorsavo.MagicLens.MLC.Annotation;

namespace Lorsavo.MagicLens.MLC.Session
{
    public class SlideshowPageEntry : SessionEntry
    {
        public SlideshowPageEntry(string sessionId, string entryType, string id, ActionType actionType, int pageNumber)
		: base(sessionId, entryType, id, actionType)
        {
            PageNumber = pageNumber;
        }

        public int PageNumber { get; private set; }

        /// <summary>
        /// Ignores the page's own data: the id is always "Page", the number always 0, and the entry
        /// type is the page's runtime class name.
        /// </summary>
        public static SlideshowPageEntry Create(string sessionId, SlideshowPage page, ActionType actionType)
        {
            return new SlideshowPageEntry(sessionId, page.GetType().Name, "Page", actionType, 0);
        }
    }
}
