/*
 * Describes the v1 persisted format as an XML root with two flags, a user list and a group list.
 * MigrateStoreV1 reads it to build v2 accounts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Authentication.Data
{
    [XmlRoot("AuthenticationSettings")]
    public class AuthenticationSettings
    {
        /// <summary>
        /// XmlSerializer needs this constructor. Elements missing from a file keep these values:
        /// internal accounts enabled, anonymous login disabled and empty lists.
        /// </summary>
        public AuthenticationSettings()
        {
            this.InternalAccountsEnabled = true;
            this.AnonymousAuthenticationEnabled = false;
            this.UserAccounts = new List<UserAccountToken>();
            this.UserGroups = new List<UserGroupToken>();
        }

        /// <summary>
        /// Copies both sequences into new lists, so later changes to the caller's collections are
        /// not reflected here.
        /// </summary>
        public AuthenticationSettings(bool allowInternalAccounts, bool allowAnonymousAuthentication, IEnumerable<UserAccountToken> users, IEnumerable<UserGroupToken> groups)
        {
            this.InternalAccountsEnabled = allowInternalAccounts;
            this.AnonymousAuthenticationEnabled = allowAnonymousAuthentication;
            this.UserAccounts = new List<UserAccountToken>(users);
            this.UserGroups = new List<UserGroupToken>(groups);
        }

        [XmlElement("InternalAccountsEnabled")]
        public bool InternalAccountsEnabled { get; set; }

        [XmlElement("AnonymousAuthenticationEnabled")]
        public bool AnonymousAuthenticationEnabled { get; set; }

        [XmlArray("Users")]
        [XmlArrayItem("User")]
        public List<UserAccountToken> UserAccounts { get; set; }

        [XmlArray("Groups")]
        [XmlArrayItem("Group")]
        public List<UserGroupToken> UserGroups { get; set; }
    }
}
