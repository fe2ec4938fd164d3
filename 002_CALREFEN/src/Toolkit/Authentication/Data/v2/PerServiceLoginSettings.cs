using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Authentication.Data.v2
{
    /// <summary>
    ///     The persistend settings for always on login.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/CALREFEN.UI.ViewModels.Pages.Login")]
    public class PerServiceLoginSettings
    {
        /// <summary>
        ///     Service id
        /// </summary>
        [DataMember]
        public string ServiceId { get; set; }

        /// <summary>
        ///     The value for automatic login.
        /// </summary>
        [DataMember]
        public bool AutoLoginEnabled { get; set; } = true;

        /// <summary>
        ///     The username for the last user logged in.
        /// </summary>
        [DataMember]
        public string LastUserLoggedIn { get; set; } = string.Empty;

        /// <summary>
        ///     Fixed list of tuple of username and the password hash that the login sends for enrolled users.
        /// </summary>        
        [DataMember]
        public List<(string, string)> RememberedPasswords { get; set; } = new List<(string, string)>();
    }
}
