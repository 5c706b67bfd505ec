/*
 * On tap, sends one request to the URL in Link and passes no response handler; a null or empty
 * Link does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.MLC.Session;
using Lorsavo.MagicLens.Core.UnityUtils;

namespace Lorsavo.MagicLens.MLC
{
    public class ToggleLivestream : TapBehaviour
    {
		private WebRequestManager webRequestManager = new WebRequestManager(1, -1);

        public string Link { get; set; }

        public override void OnTap(PointerEventData eventData)
        {
            if (string.IsNullOrEmpty(Link))
            {
                return;
            }

            // new Uri throws UriFormatException if Link is not a valid absolute URI.
            var url = new Uri(Link);

            webRequestManager.AddRequest(url, null);
        }
    }
}
