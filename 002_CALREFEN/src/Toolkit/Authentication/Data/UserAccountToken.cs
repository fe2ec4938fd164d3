using System;
using System.Xml.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Authentication.Data
{
    /// <summary>
    ///     This version can still read user data which is stored using the old object model.
    ///     Do not change the XML attribute names.
    /// </summary>
    [XmlRoot("UserToken")]
    public class UserAccountToken : IUnique
    {
        /// <summary>
        ///     This is necessary for XML serialization as the list would be otherwise null by default.
        /// </summary>
        public UserAccountToken()
        {
            // An empty array instead of null lets an account without a Groups element be
            // enumerated without a null check. When the element is present, the serializer assigns
            // a new array.
            GroupIdentifiers = Array.Empty<Guid>();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="UserAccountToken" /> class.
        /// </summary>
        /// <param name="uniqueID">The unique identifier.</param>
        /// <param name="username">The username.</param>
        /// <param name="passwordHash">The password hash.</param>
        /// <param name="isEnabled">if set to <c>true</c> the account is enabled.</param>
        /// <param name="groupIdentifiers">The group identifiers.</param>
        public UserAccountToken(
            Guid uniqueID,
            string username,
            string passwordHash,
            bool isEnabled,
            Guid[] groupIdentifiers)
        {
            // The attribute names differ from the property names (for example PasswordHash is
            // written as "Password"). Renaming a property is harmless; renaming an attribute is
            // not.
            UniqueID = uniqueID;
            UserName = username;
            PasswordHash = passwordHash;
            IsEnabled = isEnabled;
            // The array is kept as passed, not copied. A null argument leaves GroupIdentifiers
            // null, unlike the parameterless constructor.
            GroupIdentifiers = groupIdentifiers;
        }

        /// <summary>
        ///     Gets or sets the unique identifier.
        /// </summary>
        /// <value>
        ///     The unique identifier.
        /// </value>
        [XmlAttribute("ID")]
        public Guid UniqueID { get; set; }

        /// <summary>
        ///     Gets or sets the name of the user.
        /// </summary>
        /// <value>
        ///     The name of the user.
        /// </value>
        [XmlAttribute("Name")]
        public string UserName { get; set; }

        /// <summary>
        ///     Gets or sets the password hash.
        /// </summary>
        /// <value>
        ///     The password hash.
        /// </value>
        [XmlAttribute("Password")]
        public string PasswordHash { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this user account is enabled.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the account is enabled; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("IsEnabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        ///     Gets or sets the user group identifiers.
        /// </summary>
        /// <value>
        ///     The user group identifiers.
        /// </value>
        [XmlArray("Groups")]
        [XmlArrayItem("Group")]
        public Guid[] GroupIdentifiers { get; set; }
    }
}
