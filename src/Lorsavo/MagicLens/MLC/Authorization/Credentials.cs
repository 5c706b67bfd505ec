/*
 * Serializable, so JsonUtility writes userId, password and deviceId as the body keys of the token
 * request.
 */
using System;

namespace Lorsavo.MagicLens.MLC.Authorization
{
    [Serializable]
    public struct Credentials
    {
        public string userId;
        public string password;
        public string deviceId;

        public Credentials(string username, string password, string deviceId)
        {
            userId = username;
            this.password = password;
            this.deviceId = deviceId;
        }
    }
}
