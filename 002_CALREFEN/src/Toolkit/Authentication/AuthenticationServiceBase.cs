/*
 * Keeps user accounts and the automatic-login defaults in memory, all guarded by one lock on the
 * user list. Every change is persisted through an XML store. Init must run first: it picks the
 * store, loads the v2 file and, if that gives nothing, migrates the v1 file. Mutating methods look
 * an account up by name, check its permission flags, change it and save the whole state. Readers
 * get clones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit.Authentication.Model;
using CALREFEN.Toolkit.Storage;

namespace CALREFEN.Toolkit.Authentication
{
    public abstract class AuthenticationServiceBase : IAuthenticationService
    {
        public const string AuthenticationFileNameV1 = "Authentication.xml";
        public const string AuthenticationFileName = "Authentication_v2.xml";
        public const string SupportUserName = "Support";

        protected const string SupportUserPassword = "<support-password>";

        /// <summary>
        /// Also the lock object for the auto-login fields. Monitor locks are re-entrant, so
        /// SaveStore may lock again inside a caller's lock.
        /// </summary>
        protected readonly List<UserAccount> Users = new List<UserAccount>();
        /// <summary>
        /// Persisted accounts hold only action IDs. These are resolved against this list at load
        /// time, and IDs with no match are dropped.
        /// </summary>
        protected readonly List<UserAction> Actions = new List<UserAction>();
        protected bool DefaultIsAutomaticLoginEnabled;
        protected string DefaultUserForAutomaticLogin;

        protected IAuthenticationStore<Data.v2.AuthenticationSettings> AuthenticationStore;
        protected IAuthenticationStore<Data.AuthenticationSettings> AuthenticationStoreV1;

        /// <summary>
        /// The plain-XML debug store is used when IsDebug() is true, otherwise the encrypted store.
        /// A v2 load that returns null or throws triggers migration. If v1 also gives nothing, the
        /// user list is left as it was.
        /// </summary>
        protected void Init(IDirectoryRepository repository)
        {
            if (ApplicationSettings.IsDebug())
            {
                this.AuthenticationStore = new DebugXmlAuthenticationStore<Data.v2.AuthenticationSettings>(repository, AuthenticationFileName + ".debug");
                this.AuthenticationStoreV1 = new DebugXmlAuthenticationStore<Data.AuthenticationSettings>(repository, AuthenticationFileNameV1 + ".debug");
            }
            else
            {
                this.AuthenticationStore = new XmlAuthenticationStore<Data.v2.AuthenticationSettings>(repository, AuthenticationFileName);
                this.AuthenticationStoreV1 = new XmlAuthenticationStore<Data.AuthenticationSettings>(repository, AuthenticationFileNameV1);
            }

            if (!this.TryLoadStore())
            {
                this.MigrateStoreV1();
            }
        }

        /// <summary>
        /// Checks run in order: unknown name, disabled, hash mismatch. A disabled account is
        /// therefore reported as disabled whatever hash is given. A migrated empty-password account
        /// has a null hash and matches only a null passwordHash. A clone is returned, so the stored
        /// account cannot be altered through it.
        /// </summary>
        public AuthenticationResponse Login(string username, string passwordHash)
        {
            lock (this.Users)
            {
                var user = this.Users.FirstOrDefault(x => x.Name == username);

                if (user == null)
                {
                    return new AuthenticationResponse(false, AuthenticationError.UnknownUser, null);
                }

                if (!user.IsEnabled)
                {
                    return new AuthenticationResponse(false, AuthenticationError.UserDisabled, null);
                }

                if (user.PasswordHash != passwordHash)
                {
                    return new AuthenticationResponse(false, AuthenticationError.WrongCredentials, null);
                }

                return new AuthenticationResponse(true, AuthenticationError.None, user.Clone());
            }
        }

        public void Logout(string username)
        {
        }

        /// <summary>
        /// Returns clones, so a caller's edits only take effect when passed back through UpdateUser
        /// or the other mutators.
        /// </summary>
        public List<UserAccount> GetUsers()
        {
            lock (this.Users)
            {
                return this.Users.Select(x => x.Clone()).ToList();
            }
        }

        public bool GetDefaultIsAutomaticLoginEnabled()
        {
            return this.DefaultIsAutomaticLoginEnabled;
        }

        public string GetDefaultUserForAutomaticLogin()
        {
            return this.DefaultUserForAutomaticLogin;
        }

        /// <summary>
        /// The support account as set up by EnsureSupportUser is hidden, so it is not listed here.
        /// </summary>
        public List<UserAccount> GetVisibleUsers()
        {
            lock (this.Users)
            {
                return this.Users.Where(x => x.IsEnabled && x.IsVisible).Select(x => x.Clone()).ToList();
            }
        }

        /// <summary>
        /// Hidden accounts that are disabled do not count.
        /// </summary>
        public bool HasInvisibleUsers()
        {
            lock (this.Users)
            {
                return this.Users.Any(x => x.IsEnabled && !x.IsVisible);
            }
        }

        public List<UserAction> GetActions()
        {
            return this.Actions.ToList();
        }

        /// <summary>
        /// Returns the stored instance, not a clone. It starts enabled and visible, with every
        /// permission flag true and no actions.
        /// </summary>
        public UserAccount CreateUser(string username, string passwordHash)
        {
            lock (this.Users)
            {
                // Every existing name is in the comparison list, so EnsureUniqueName
                // decides how a clash with it is resolved. Passing other names only would let an
                // unchanged name through.
                username = NamingUtility.EnsureUniqueName(username, this.Users.Select(x => x.Name).ToList());

                var account = new UserAccount { Name = username, PasswordHash = passwordHash };

                this.Users.Add(account);
                this.SaveStore();

                return account;
            }
        }

        /// <summary>
        /// The argument's Name must match a stored account, or First throws
        /// InvalidOperationException. Each setting is copied only if the stored account's flag
        /// allows it; the flags and the hash are never taken from the argument. For example, on the
        /// support account only IsEnabled changes.
        /// </summary>
        public void UpdateUser(UserAccount user)
        {
            lock (this.Users)
            {
                var account = this.Users.First(x => x.Name == user.Name);

                if (account.EnableCanRememberPasswordAllowed)
                {
                    account.CanEnableRememberPassword = user.CanEnableRememberPassword;
                }

                if (account.DisableAllowed)
                {
                    account.IsEnabled = user.IsEnabled;
                }

                if (account.ChangeVisibleAllowed)
                {
                    account.IsVisible = user.IsVisible;
                }

                if (account.ChangeActionsAllowed)
                {
                    account.Actions = user.Actions.ToList();
                }

                this.SaveStore();
            }
        }

        /// <summary>
        /// The user's current name is excluded from the set, so it does not count as taken.
        /// </summary>
        public void RenameUser(UserAccount user, string newUsername)
        {
            lock (this.Users)
            {
                newUsername = NamingUtility.EnsureUniqueName(newUsername, this.Users.Where(x => x.Name != user.Name).Select(x => x.Name));

                // Throws InvalidOperationException if the name is missing or RenameAllowed is
                // false; nothing is saved in that case.
                this.Users.First(x => x.Name == user.Name && x.RenameAllowed).Name = newUsername;

                this.SaveStore();
            }
        }

        /// <summary>
        /// A missing or locked account throws InvalidOperationException, and a differing old hash
        /// throws LocalizableException. Either way nothing is changed or saved.
        /// </summary>
        public void ChangeUserPassword(string username, string oldPasswordHash, string newPasswordHash)
        {
            lock (this.Users)
            {
                var account = this.Users.First(x => x.Name == username && x.PasswordChangeAllowed);

                if (account.PasswordHash != oldPasswordHash)
                {
                    throw new LocalizableException("Change password failed");
                }

                account.PasswordHash = newPasswordHash;

                this.SaveStore();
            }
        }

        /// <summary>
        /// Throws if no deletable account has this name, so the support account cannot be removed
        /// here.
        /// </summary>
        public void DeleteUser(string username)
        {
            lock (this.Users)
            {
                var account = this.Users.First(x => x.Name == username && x.DeleteAllowed);

                this.Users.Remove(account);

                // Keeps the saved default from pointing at the removed name.
                if (this.DefaultUserForAutomaticLogin == account?.Name)
                {
                    this.DefaultUserForAutomaticLogin = null;
                }

                this.SaveStore();
            }
        }

        public void SetDefaultIsAutomaticLoginEnabled(bool isEnabled)
        {
            lock (this.Users)
            {
                this.DefaultIsAutomaticLoginEnabled = isEnabled;

                this.SaveStore();
            }
        }

        /// <summary>
        /// Accounts without SetAsDefaultForAutomaticLoginAllowed, such as the support account, make
        /// First throw and keep the current default.
        /// </summary>
        public void SetDefaultUserForAutomaticLogin(string username)
        {
            lock (this.Users)
            {
                var account = this.Users.First(x => x.Name == username && x.SetAsDefaultForAutomaticLoginAllowed);

                this.DefaultUserForAutomaticLogin = account.Name;

                this.SaveStore();
            }
        }

        /// <summary>
        /// Takes no lock, so the caller must hold it, as MigrateStoreV1 does. Creates the account
        /// if missing, then resets its hash and all flags, leaving DisableAllowed as the only true
        /// permission. It is granted every action now in Actions. IsEnabled is kept, or true for a
        /// new account.
        /// </summary>
        protected void EnsureSupportUser()
        {
            var supportUser = this.Users.FirstOrDefault(x => x.Name == SupportUserName);

            if (supportUser == null)
            {
                this.Users.Add(supportUser = new UserAccount());
            }

            supportUser.Name = SupportUserName;
            supportUser.PasswordHash = AuthenticationHelper.ConvertToHash(SupportUserPassword);
            supportUser.CanEnableRememberPassword = false;
            supportUser.IsVisible = false;
            supportUser.Actions = this.Actions.ToList();
            supportUser.DeleteAllowed = false;
            supportUser.RenameAllowed = false;
            supportUser.PasswordChangeAllowed = false;
            supportUser.EnableCanRememberPasswordAllowed = false;
            supportUser.DisableAllowed = true;
            supportUser.ChangeVisibleAllowed = false;
            supportUser.SetAsDefaultForAutomaticLoginAllowed = false;
            supportUser.ChangeActionsAllowed = false;
        }

        /// <summary>
        /// Returns false and logs when the store throws, and returns false when it yields null. The
        /// list is cleared only after a non-null store is loaded.
        /// </summary>
        private bool TryLoadStore()
        {
            lock (this.Users)
            {
                try
                {
                    var store = this.AuthenticationStore.Load();

                    if (store == null)
                    {
                        return false;
                    }

                    this.Users.Clear();

                    // Action IDs keep Actions' order. For example, IDs [B, Z] with Actions [A, B]
                    // give [B], and Z is gone from the file after the next SaveStore.
                    store.UserAccounts.ForEach(x => this.Users.Add(new UserAccount
                    {
                        Name = x.Name,
                        PasswordHash = x.PasswordHash,
                        CanEnableRememberPassword = x.CanEnableRememberPassword,
                        IsEnabled = x.IsEnabled,
                        IsVisible = x.IsVisible,
                        Actions = this.Actions.Where(y => x.ActionIdentifiers.Contains(y.UniqueID)).ToList(),
                        DeleteAllowed = x.DeleteAllowed,
                        RenameAllowed = x.RenameAllowed,
                        PasswordChangeAllowed = x.PasswordChangeAllowed,
                        EnableCanRememberPasswordAllowed = x.EnableCanRememberPasswordAllowed,
                        DisableAllowed = x.DisableAllowed,
                        ChangeVisibleAllowed = x.ChangeVisibleAllowed,
                        SetAsDefaultForAutomaticLoginAllowed = x.SetAsDefaultForAutomaticLoginAllowed,
                        ChangeActionsAllowed = x.ChangeActionsAllowed
                    }));

                    this.DefaultIsAutomaticLoginEnabled = store.DefaultIsAutomaticLoginEnabled;
                    this.DefaultUserForAutomaticLogin = store.DefaultUserForAutomaticLogin;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// An exception is logged and ends migration without saving or deleting the v1 file. This
        /// happens when two groups share an ID (ToDictionary) or a user names an unknown group
        /// (KeyNotFoundException).
        /// </summary>
        private void MigrateStoreV1()
        {
            lock (this.Users)
            {
                try
                {
                    var store = this.AuthenticationStoreV1.Load();

                    if (store == null)
                    {
                        return;
                    }

                    this.Users.Clear();

                    var groupsById = store.UserGroups.ToDictionary(x => x.UniqueID);

                    // An action is granted when any of the user's groups lists it. For example,
                    // groups G1 [X] and G2 [Y] give a member of both X and Y. A hash equal to the
                    // empty-string hash becomes null, and the other fields keep UserAccount
                    // defaults.
                    store.UserAccounts.ForEach(x => this.Users.Add(new UserAccount
                    {
                        Name = x.UserName,
                        PasswordHash = x.PasswordHash == AuthenticationHelper.ConvertToHash("") ? null : x.PasswordHash,
                        IsEnabled = x.IsEnabled,
                        Actions = this.Actions.Where(y => x.GroupIdentifiers.Any(z => groupsById[z].ActionIdentifiers.Contains(y.UniqueID))).ToList()
                    }));

                    // Resets a v1 account named Support rather than adding a second one. Its
                    // enabled state then follows the v1 InternalAccountsEnabled setting.
                    this.EnsureSupportUser();

                    this.Users.First(x => x.Name == SupportUserName).IsEnabled = store.InternalAccountsEnabled;

                    // Saved before deletion, so if Save throws, the v1 file remains.
                    this.SaveStore();

                    this.AuthenticationStoreV1.Delete();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Writes the full state each time, with each account's actions reduced to their IDs. It
        /// does nothing before Init has set the store.
        /// </summary>
        private void SaveStore()
        {
            lock (this.Users)
            {
                if (this.AuthenticationStore == null)
                {
                    return;
                }

                var users = this.Users.Select(x => new Data.v2.UserAccountToken
                {
                    Name = x.Name,
                    PasswordHash = x.PasswordHash,
                    CanEnableRememberPassword = x.CanEnableRememberPassword,
                    IsEnabled = x.IsEnabled,
                    IsVisible = x.IsVisible,
                    ActionIdentifiers = x.Actions.Select(y => y.UniqueID).ToList(),
                    DeleteAllowed = x.DeleteAllowed,
                    RenameAllowed = x.RenameAllowed,
                    PasswordChangeAllowed = x.PasswordChangeAllowed,
                    EnableCanRememberPasswordAllowed = x.EnableCanRememberPasswordAllowed,
                    DisableAllowed = x.DisableAllowed,
                    ChangeVisibleAllowed = x.ChangeVisibleAllowed,
                    SetAsDefaultForAutomaticLoginAllowed = x.SetAsDefaultForAutomaticLoginAllowed,
                    ChangeActionsAllowed = x.ChangeActionsAllowed
                }).ToList();

                var store = new Data.v2.AuthenticationSettings
                {
                    UserAccounts = users,
                    DefaultIsAutomaticLoginEnabled = this.DefaultIsAutomaticLoginEnabled,
                    DefaultUserForAutomaticLogin = this.DefaultUserForAutomaticLogin,
                };

                this.AuthenticationStore.Save(store);
            }
        }
    }
}
