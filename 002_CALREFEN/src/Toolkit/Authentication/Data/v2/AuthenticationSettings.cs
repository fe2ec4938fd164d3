using System.Collections.Generic;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Authentication.Data.v2
{
    /// <summary>
    ///     The login settings stored globally for the whole CALREFEN.
    /// </summary>
    [XmlRoot("AuthenticationSettings")]
    public class AuthenticationSettings
    {
        /// <summary>
        ///     The default value for automatic login settings for the whole CALREFEN.
        /// </summary>
        [XmlAttribute("DefaultIsAutomaticLoginEnabled")]
        public bool DefaultIsAutomaticLoginEnabled { get; set; }

        /// <summary>
        ///     The default user for automatic login for the whole CALREFEN.
        /// </summary>
        [XmlAttribute("DefaultUserForAutomaticLogin")]
        public string DefaultUserForAutomaticLogin { get; set; }

        /// <summary>
        ///     Gets or sets the user accounts.
        /// </summary>
        /// <value>
        ///     The user accounts.
        /// </value>
        [XmlArray("Users")]
        [XmlArrayItem("User")]
        public List<UserAccountToken> UserAccounts { get; set; } = new List<UserAccountToken>();
    }
}
