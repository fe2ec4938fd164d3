using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Authentication.Data.v2
{
    /// <summary>
    ///     A user account.
    /// </summary>
    [XmlRoot("UserAccountToken")]
    public class UserAccountToken
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the password hash.
        /// </summary>
        /// <value>
        /// The hashed password.
        /// </value>
        [XmlAttribute("PasswordHash")]
        public string PasswordHash { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can enable remember password.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can enable remember password; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("CanEnableRememberPassword")]
        public bool CanEnableRememberPassword { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether one can login as this user.
        /// </summary>
        /// <value>
        ///   <c>true</c> if it is enabled; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("IsEnabled")]
        public bool IsEnabled { get; set; }
    
        /// <summary>
        /// Gets or sets a value indicating whether it is visible in the user list.
        /// </summary>
        /// <value>
        ///   <c>true</c> if it is visible; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("IsVisible")]
        public bool IsVisible { get; set; }
  
        /// <summary>
        /// Gets or sets a value indicating whether the user account can be deleted.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is removable; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("DeleteAllowed")]
        public bool DeleteAllowed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user account can be renamend.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user account is renamable; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("RenameAllowed")]
        public bool RenameAllowed { get; set; }
  
        /// <summary>
        /// Gets or sets a value indicating whether the password of the user account can be changed.
        /// </summary>
        /// <value>
        /// <c>true</c> if the password can be changed; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("PasswordChangeAllowed")]
        public bool PasswordChangeAllowed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether it is allowed to enable Remember Passord for this account.
        /// </summary>
        /// <value>
        ///   <c>true</c> if it is enabling Remember Password is allowed; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("EnableCanRememberPasswordAllowed")]
        public bool EnableCanRememberPasswordAllowed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a user account can be disabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user account can be disabled; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("DisableAllowed")]
        public bool DisableAllowed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the visible state of a user account can be changed.
        /// </summary>
        /// <value>
        /// <c>true</c> if the visible state of the user account can be changed; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("ChangeVisibleAllowed")]
        public bool ChangeVisibleAllowed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether an account can be set as default account for automatic login.
        /// </summary>
        /// <value>
        ///    <c>true</c> if the account can be set as default account for automatic login; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("SetAsDefaultForAutomaticLoginAllowed")]
        public bool SetAsDefaultForAutomaticLoginAllowed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the list of action identifiers can be changed.
        /// </summary>
        /// <value>
        ///    <c>true</c> if the list of action identifiers can be changed; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("ChangeActionsAllowed")]
        public bool ChangeActionsAllowed { get; set; }

    /// <summary>
    /// Gets or sets the action identifiers.
    /// </summary>
    /// <value>
    /// The action identifiers.
    /// </value>
    [XmlArray("ActionIdentifiers")]
    [XmlArrayItem("ActionIdentifier")]
    public List<Guid> ActionIdentifiers
    {
      // Unlike the attributes above, this is written as a child element with one ActionIdentifier
      // per Guid. It starts as an empty list, so an account without that element still has one;
      // items read from XML are appended to it.
      get;
      set;
    } = new List<Guid>();
  }
}
