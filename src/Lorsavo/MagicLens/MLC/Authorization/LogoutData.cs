/*
 * Filled by JsonUtility from the logout response; the private field takes the redirectUrl key.
 */
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Authorization
{
    [System.Serializable]
    public class LogoutData
    {
        [SerializeField]
        private string redirectUrl;

        public string RedirectUrl { get { return redirectUrl; } set { redirectUrl = value; } }
    }
}
