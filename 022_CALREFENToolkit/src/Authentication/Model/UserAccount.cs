using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Authentication.Model
{
    /// <summary>
    /// Represents a user account.
    /// </summary>
    [DataContract]
    public class UserAccount : ICloneable<UserAccount>
    {
        /// <summary>
        /// Copy for editing. Actions becomes a new list, but the UserAction objects in it are
        /// shared with the original. A null Actions throws here.
        /// </summary>
        public UserAccount Clone()
        {
            // Every DataMember is listed here. A property added to the class must be added here
            // too, or clones lose its value.
            return new UserAccount
            {
                Name = Name,
                PasswordHash = PasswordHash,
                CanEnableRememberPassword = CanEnableRememberPassword,
                IsEnabled = IsEnabled,
                IsVisible = IsVisible,
                Actions = Actions.ToList(),
                DeleteAllowed = DeleteAllowed,
                RenameAllowed = RenameAllowed,
                PasswordChangeAllowed = PasswordChangeAllowed,
                EnableCanRememberPasswordAllowed = EnableCanRememberPasswordAllowed,
                DisableAllowed = DisableAllowed,
                ChangeVisibleAllowed = ChangeVisibleAllowed,
                SetAsDefaultForAutomaticLoginAllowed = SetAsDefaultForAutomaticLoginAllowed,
                ChangeActionsAllowed = ChangeActionsAllowed
            };
        }

        /// <summary>
        /// Explicit non-generic Clone, so callers that only know ICloneable get the same typed
        /// copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Checks whether this user is allowed to execute an action that is identified by the given guid.
        /// </summary>
        public bool CanExecute(Guid actionId)
        {
            // Matches on GUID only and ignores the action's name.
            return Actions.Any(x => x.UniqueID == actionId);
        }

        /// <summary>
        /// Checks whether this user is allowed to execute an action that is identified by the given name.
        /// </summary>
        public bool CanExecute(string actionName)
        {
            // A null name counts as allowed. Any other name must match exactly, case included.
            return actionName == null || Actions.Any(x => x.Name == actionName);
        }

        /// <summary>
        /// Name of the user account.
        /// </summary>
        [DataMember]
        public string Name { get; set; }


        /// <summary>
        /// Hash of the password.
        /// </summary>
        [DataMember]
        public string PasswordHash { get; set; }


        /// <summary>
        /// Specifies whether this account can remember the password.
        /// </summary>
        [DataMember]
        public bool CanEnableRememberPassword { get; set; } = true; 


        /// <summary>
        /// Specifies whether this account is enabled. Non-enabled accounts cannot log in.
        /// </summary>
        [DataMember] 
        public bool IsEnabled { get; set; } = true;


        /// <summary>
        /// Specifies whether this account is visible to the user in the login page.
        /// </summary>
        [DataMember]
        public bool IsVisible { get; set; } = true;


        /// <summary>
        /// A list of the user's actions.
        /// </summary>
        [DataMember]
        public List<UserAction> Actions { get; set; } = new List<UserAction>();


        /// <summary>
        /// Specifies whether this user can be deleted.
        /// </summary>
        [DataMember] 
        public bool DeleteAllowed { get; set; } = true;


        /// <summary>
        /// Specifies whether this user can be renamed.
        /// </summary>
        [DataMember] 
        public bool RenameAllowed { get; set; } = true;


        /// <summary>
        /// Specifies whether this user's password can be changed.
        /// </summary>
        [DataMember] 
        public bool PasswordChangeAllowed { get; set; } = true;


        /// <summary>
        /// Specifies whether the 'CanEnableRememberPassword' property can be changed.
        /// </summary>
        [DataMember] 
        public bool EnableCanRememberPasswordAllowed { get; set; } = true;


        /// <summary>
        /// Specifies whether the 'IsEnabled' property can be changed.
        /// </summary>
        [DataMember] 
        public bool DisableAllowed { get; set; } = true;


        /// <summary>
        /// Specifies whether the 'IsVisible' property can be changed.
        /// </summary>
        [DataMember] 
        public bool ChangeVisibleAllowed { get; set; } = true;


        /// <summary>
        /// Specifies whether the account can be set as the default for automatic login.
        /// </summary>
        [DataMember] 
        public bool SetAsDefaultForAutomaticLoginAllowed { get; set; } = true;


        /// <summary>
        /// Specifies whether the Actions can be changed.
        /// </summary>
        [DataMember] 
        public bool ChangeActionsAllowed { get; set; } = true;
    }
}
