/*
 * Holds the decoded token payload read by JsonUtility. Its private fields are filled from JSON
 * keys with the same names, and keys absent from the payload leave 0 or null. The properties are
 * read-only, and TokenReceiveCheck uses only UserId and UserRights.
 */
using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Authorization
{
    [Serializable]
    public class TokenPayload
    {
        [SerializeField]
        private int id;
        [SerializeField]
        private int customerId;
        [SerializeField]
        private string deviceId;
        [SerializeField]
        private string userId;
        [SerializeField]
        private string firstName;
        [SerializeField]
        private string lastName;
        [SerializeField]
        private UserRights userRights;

        public int Id { get { return id; } }
        public int CustomerId { get { return customerId; } }
        public string DeviceId { get { return deviceId; } }
        public string UserId { get { return userId; } }
        public string FirstName { get { return firstName; } }
        public string LastName { get { return lastName; } }
        public UserRights UserRights { get { return userRights; } }
    }
}
