using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Authentication.Data
{
    /// <summary>
    /// Element and attribute names here are the file format. Renaming one stops existing files from
    /// loading that value.
    /// </summary>
    [XmlRoot("AuthenticationSettings")]
    public class AuthenticationSettings
    {
        /// <summary>
        /// Parameterless constructor used by XmlSerializer. It allows internal accounts, denies
        /// anonymous login and starts with empty lists.
        /// </summary>
        public AuthenticationSettings()
        {
            InternalAccountsEnabled = true;
            AnonymousAuthenticationEnabled = false;
            UserAccounts = new List<UserAccountToken>();
            UserGroups = new List<UserGroupToken>();
        }

        /// <summary>
        /// Copies both sequences into new lists, so later changes to the caller's collections do
        /// not show here. A null sequence throws.
        /// </summary>
        public AuthenticationSettings(
            bool allowInternalAccounts,
            bool allowAnonymousAuthentication,
            IEnumerable<UserAccountToken> users,
            IEnumerable<UserGroupToken> groups)
        {
            InternalAccountsEnabled = allowInternalAccounts;
            AnonymousAuthenticationEnabled = allowAnonymousAuthentication;
            UserAccounts = new List<UserAccountToken>(users);
            UserGroups = new List<UserGroupToken>(groups);
        }

        /// <summary>
        /// Specifies whether internal accounts are allowed.
        /// </summary>
        [XmlElement("InternalAccountsEnabled")]
        public bool InternalAccountsEnabled { get; set; }

        /// <summary>
        /// Specifies whether anonymous authentication is allowed.
        /// </summary>
        [XmlElement("AnonymousAuthenticationEnabled")]
        public bool AnonymousAuthenticationEnabled { get; set; }

        /// <summary>
        /// Gets or sets a collection of all users that have access rights.
        /// </summary>
        [XmlArray("Users")]
        [XmlArrayItem("User")]
        public List<UserAccountToken> UserAccounts { get; set; }

        /// <summary>
        /// Gets or sets a collection of user groups which have certain access rights.
        /// Users that are group members with that group have access rights as defined by the 
        /// group's specification.
        /// </summary>
        [XmlArray("Groups")]
        [XmlArrayItem("Group")]
        public List<UserGroupToken> UserGroups { get; set; }
    }


    /// <summary>
    /// User in this format. Rights come through group membership, which is referenced by group GUID
    /// rather than by name.
    /// </summary>
    [XmlRoot("UserToken")]
    public class UserAccountToken : IUnique
    {
        public UserAccountToken()
        {
            // An empty array rather than null, so readers can enumerate it even when the XML has
            // no groups element.
            GroupIdentifiers = new Guid[0];
        }

        /// <summary>
        /// Keeps the given array itself, so later changes to the caller's array show here.
        /// </summary>
        public UserAccountToken(Guid uniqueID, string username, string passwordHash, bool isEnabled, Guid[] groupIdentifiers)
        {
            UniqueID = uniqueID;
            UserName = username;
            PasswordHash = passwordHash;
            IsEnabled = isEnabled;
            GroupIdentifiers = groupIdentifiers;
        }


        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        /// <value>
        /// The unique identifier.
        /// </value>
        [XmlAttribute("ID")]
        public Guid UniqueID { get; set; }


        /// <summary>
        /// Gets the user name.
        /// </summary>
        [XmlAttribute("Name")]
        public string UserName { get; set; }


        /// <summary>
        /// Gets the passphrase of the user.
        /// </summary>
        [XmlAttribute("Password")]
        public string PasswordHash { get; set; }


        /// <summary>
        /// Gets whether this account is enabled.
        /// </summary>
        [XmlAttribute("IsEnabled")]
        public bool IsEnabled { get; set; }


        /// <summary>
        /// Gets a collection of user group identifiers, the user is member of.
        /// </summary>
        [XmlArray("Groups")]
        [XmlArrayItem("Group")]
        public Guid[] GroupIdentifiers { get; set; }
    }


    /// <summary>
    /// Group in this format. Each right it grants is an action GUID.
    /// </summary>
    [XmlRoot("GroupToken")]
    public class UserGroupToken : IUnique
    {
        public UserGroupToken()
        {
            // An empty array rather than null, so readers can enumerate it even when the XML has
            // no actions element.
            ActionIdentifiers = new Guid[0];
        }

        public UserGroupToken(Guid uniqueID, string groupName, Guid[] actionIdentifiers)
        {
            UniqueID = uniqueID;
            GroupName = groupName;
            ActionIdentifiers = actionIdentifiers;
        }


        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        /// <value>
        /// The unique identifier.
        /// </value>
        [XmlAttribute("ID")]
        public Guid UniqueID { get; set; }


        /// <summary>
        /// Gets or sets the name of the group.
        /// </summary>
        [XmlAttribute("Name")]
        public string GroupName { get; set; }


        /// <summary>
        /// Gets the available actions/rights that are represented by this group.
        /// </summary>
        [XmlArray("Actions")]
        [XmlArrayItem("Action")]
        public Guid[] ActionIdentifiers { get; set; }
    }
}
