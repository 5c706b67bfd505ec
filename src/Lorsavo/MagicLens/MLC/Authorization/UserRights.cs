/*
 * Models a user's permissions as Unity-serializable data: a root flag plus per-customer and
 * per-experience roles, each role carrying a list of right names. Fields are private
 * [SerializeField] members exposed through read-only properties, and HasRight holds the only
 * logic, deciding whether a right applies to a given customer and experience.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Authorization
{
    [Serializable]
    public class UserRights
    {
        [SerializeField]
        private bool isRoot;
        [SerializeField]
        private UserIdentity identities;

        public bool IsRoot
        {
            get
            {
                return isRoot;
            }
        }

        public UserIdentity Identities
        {
            get
            {
                return identities;
            }
        }

        /// <summary>
        /// Root users pass every check. Otherwise the right is granted if any customer entry with
        /// customerId, or any experience entry with experienceId, has a role listing the exact
        /// right string (case-sensitive List.Contains). All entries with a matching id are tried,
        /// and no match in either list yields false.
        /// </summary>
        public bool HasRight(string right, int customerId, int experienceId)
        {
            if (isRoot)
            {
                return true;
            }

            List<IdentityCustomer> customers = identities.Customers;
            foreach (IdentityCustomer customer in customers)
            {
                if (customer.Id == customerId)
                {
                    bool contains = customer.Role.Rights.Contains(right);
                    if (contains)
                    {
                        return true;
                    }
                }
            }

            List<IdentityExperience> experiences = identities.Experiences;
            foreach (IdentityExperience experience in experiences)
            {
                if (experience.Id == experienceId)
                {
                    bool contains = experience.Role.Rights.Contains(right);
                    if (contains)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    [Serializable]
    public class UserIdentity
    {
        [SerializeField]
        private List<IdentityCustomer> customers;
        [SerializeField]
        private List<IdentityExperience> experiences;

        public List<IdentityCustomer> Customers
        {
            get
            {
                return customers;
            }
        }

        public List<IdentityExperience> Experiences
        {
            get
            {
                return experiences;
            }
        }
    }

    [Serializable]
    public class IdentityCustomer
    {
        [SerializeField]
        private int id;
        [SerializeField]
        private UserRole role;

        public int Id
        {
            get
            {
                return id;
            }
        }
        public UserRole Role
        {
            get
            {
                return role;
            }
        }
    }

    [Serializable]
    public class IdentityExperience
    {
        [SerializeField]
        private int id;
        [SerializeField]
        private UserRole role;

        public int Id
        {
            get
            {
                return id;
            }
        }
        public UserRole Role
        {
            get
            {
                return role;
            }
        }
    }

    [Serializable]
    public class UserRole
    {
        [SerializeField]
        private string name;
        [SerializeField]
        private List<string> rights;

        public string Name
        {
            get
            {
                return name;
            }
        }
        public List<string> Rights
        {
            get
            {
                return rights;
            }
        }
    }
}
