/*
 * Holds one user's name, password hash, state flags and granted actions. It also holds the
 * permission flags that decide which of these the service may change later. Every flag defaults to
 * true, so a new account is enabled, visible and fully editable, with no actions. Clone gives
 * callers an independent copy, and the CanExecute overloads test granted actions by ID or name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Authentication.Model
{
    [DataContract]
    public class UserAccount : ICloneable<UserAccount>, ICloneable
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string PasswordHash { get; set; }

        [DataMember]
        public bool CanEnableRememberPassword { get; set; } = true;

        [DataMember]
        public bool IsEnabled { get; set; } = true;

        [DataMember]
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Starts empty, so both CanExecute overloads fail for any ID or non-null name until
        /// actions are granted.
        /// </summary>
        [DataMember]
        public List<UserAction> Actions { get; set; } = new List<UserAction>();

        [DataMember]
        public bool DeleteAllowed { get; set; } = true;

        [DataMember]
        public bool RenameAllowed { get; set; } = true;

        [DataMember]
        public bool PasswordChangeAllowed { get; set; } = true;

        [DataMember]
        public bool EnableCanRememberPasswordAllowed { get; set; } = true;

        [DataMember]
        public bool DisableAllowed { get; set; } = true;

        [DataMember]
        public bool ChangeVisibleAllowed { get; set; } = true;

        [DataMember]
        public bool SetAsDefaultForAutomaticLoginAllowed { get; set; } = true;

        [DataMember]
        public bool ChangeActionsAllowed { get; set; } = true;

        /// <summary>
        /// The action list is new but holds the same UserAction objects. Adding or removing actions
        /// on the clone leaves the original list untouched.
        /// </summary>
        public UserAccount Clone()
        {
            return new UserAccount
            {
                Name = this.Name,
                PasswordHash = this.PasswordHash,
                CanEnableRememberPassword = this.CanEnableRememberPassword,
                IsEnabled = this.IsEnabled,
                IsVisible = this.IsVisible,
                Actions = this.Actions.ToList(),
                DeleteAllowed = this.DeleteAllowed,
                RenameAllowed = this.RenameAllowed,
                PasswordChangeAllowed = this.PasswordChangeAllowed,
                EnableCanRememberPasswordAllowed = this.EnableCanRememberPasswordAllowed,
                DisableAllowed = this.DisableAllowed,
                ChangeVisibleAllowed = this.ChangeVisibleAllowed,
                SetAsDefaultForAutomaticLoginAllowed = this.SetAsDefaultForAutomaticLoginAllowed,
                ChangeActionsAllowed = this.ChangeActionsAllowed
            };
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Matches by ID only; the action's name is ignored.
        /// </summary>
        public bool CanExecute(Guid actionId)
        {
            return this.Actions.Any(x => x.UniqueID == actionId);
        }

        /// <summary>
        /// A null name always passes. Otherwise the account needs an action with exactly that name,
        /// compared case-sensitively.
        /// </summary>
        public bool CanExecute(string actionName)
        {
            return actionName == null || this.Actions.Any(x => x.Name == actionName);
        }
    }
}
