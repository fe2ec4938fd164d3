/*
 * Keeps the in-memory list of user accounts and actions behind an authentication service, checks
 * logins against stored password hashes, and writes every change back through a version 2 store. A
 * subclass calls Init, which picks debug or XML stores and loads the v2 file, falling back to
 * migrating the v1 file when that load fails. Users doubles as the lock object for reads and
 * changes of accounts, and each mutator ends by calling SaveStore, which rebuilds the whole
 * settings object from Users, Actions and the two automatic-login defaults. Accounts are found by
 * Name throughout, so a stale name makes First throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Repository;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit.Authentication.Data;
using CALREFEN.Toolkit.Authentication.Model;
using CALREFEN.Toolkit.Model;

namespace CALREFEN.Toolkit.Authentication
{
    public abstract class AuthenticationServiceBase : NotifyPropertyChangedImpl, IAuthenticationService
    {
        public const string AuthenticationFileNameV1 = "Authentication.xml";
        /// <summary>
        /// The version 2 file is the one read and written from here on; the v1 file is only read
        /// during migration and then deleted.
        /// </summary>
        public const string AuthenticationFileName = "Authentication_v2.xml";
        public const string SupportUserName = "Support";
        /// <summary>
        /// EnsureSupportUser hashes this with AuthenticationHelper.ConvertToHash before putting it
        /// on the support account.
        /// </summary>
        protected const string SupportUserPassword = "<support-password>";

        /// <summary>
        /// Serves as both the account list and the lock object; being readonly, the lock target
        /// cannot be swapped.
        /// </summary>
        protected readonly List<UserAccount> Users = new List<UserAccount>();
        /// <summary>
        /// TryLoadStore fills this before loading accounts; accounts refer to entries in it, and
        /// SaveStore writes them out by UniqueID.
        /// </summary>
        protected List<UserAction> Actions = new List<UserAction>();

        protected bool DefaultIsAutomaticLoginEnabled;
        /// <summary>
        /// Holds an account Name rather than a reference; DeleteUser clears it when that account is
        /// removed.
        /// </summary>
        protected string DefaultUserForAutomaticLogin;

        protected IAuthenticationStore<Data.v2.AuthenticationSettings> AuthenticationStore;
        protected IAuthenticationStore<Data.AuthenticationSettings> AuthenticationStoreV1;

        private UserAccount _lastLoggedInUser;

        /// <summary>
        /// The debug build gets stores that write plain XML under a .debug name, so the two builds
        /// use separate files.
        /// </summary>
        protected void Init(IDirectoryRepository repository)
        {
            if (ApplicationSettings.IsDebug())
            {
                AuthenticationStore = new DebugXmlAuthenticationStore<Data.v2.AuthenticationSettings>(repository, AuthenticationFileName);
                AuthenticationStoreV1 = new DebugXmlAuthenticationStore<Data.AuthenticationSettings>(repository, AuthenticationFileNameV1);
            }
            else
            {
                AuthenticationStore = new XmlAuthenticationStore<Data.v2.AuthenticationSettings>(repository, AuthenticationFileName);
                AuthenticationStoreV1 = new XmlAuthenticationStore<Data.AuthenticationSettings>(repository, AuthenticationFileNameV1);
            }

            // TryLoadStore returns false when the v2 file is absent, loads as null or throws; only
            // then is the v1 file migrated, so once a v2 file loads the v1 file is ignored.
            if (!TryLoadStore())
                MigrateStoreV1();
        }

        public UserAccount LastLoggedInUser
        {
            get { return _lastLoggedInUser; }
            private set
            {
                // Skips the event when the value is unchanged, so a second Logout with nobody
                // logged in raises nothing.
                if (value == _lastLoggedInUser)
                    return;

                _lastLoggedInUser = value;
                OnPropertyChanged(nameof(LastLoggedInUser));
            }
        }

        public AuthenticationResponse Login(string username, string passwordHash)
        {
            lock (Users)
            {
                // Names match with string ==, so the lookup is exact and case-sensitive; the first
                // match wins.
                var user = Users.FirstOrDefault(x => x.Name == username);
                // Checks run in a fixed order: an unknown name is reported before the enabled
                // state, and that before the password.
                if (user == null)
                    return new AuthenticationResponse(false, AuthenticationError.UnknownUser, null);

                if (!user.IsEnabled)
                    return new AuthenticationResponse(false, AuthenticationError.UserDisabled, null);

                // Compares hash strings directly; an account migrated with an empty v1 password
                // has a null hash and matches only a null passwordHash.
                if (user.PasswordHash != passwordHash)
                    return new AuthenticationResponse(false, AuthenticationError.WrongCredentials, null);

                // The response carries the same Clone result that LastLoggedInUser now holds.
                LastLoggedInUser = user.Clone();
                return new AuthenticationResponse(true, AuthenticationError.None, LastLoggedInUser);
            }
        }

        public void Logout(string username)
        {
            lock (Users)
            {
                LastLoggedInUser = null;
            }
        }

        public List<UserAccount> GetUsers()
        {
            lock (Users)
            {
                // Returns what Clone gives for each stored account; stored accounts change only
                // through the mutators below, which look them up by name.
                return Users
                    .Select(x => x.Clone())
                    .ToList();
            }
        }

        public bool GetDefaultIsAutomaticLoginEnabled()
        {
            return DefaultIsAutomaticLoginEnabled;
        }

        public string GetDefaultUserForAutomaticLogin()
        {
            return DefaultUserForAutomaticLogin;
        }

        public List<UserAccount> GetVisibleUsers()
        {
            lock (Users)
            {
                // An account must be both enabled and visible to be listed; disabled accounts are
                // left out whatever their visibility.
                return Users
                    .Where(x => x.IsEnabled && x.IsVisible)
                    .Select(x => x.Clone())
                    .ToList();
            }
        }

        public bool HasInvisibleUsers()
        {
            lock (Users)
            {
                // True only for enabled hidden accounts, such as the support account after a
                // migration where the v1 internal accounts were enabled.
                return Users
                    .Any(x => x.IsEnabled && !x.IsVisible);
            }
        }

        public List<UserAction> GetActions()
        {
            return Actions.ToList();
        }

        public UserAccount CreateUser(string username, string passwordHash)
        {
            lock (Users)
            {
                // Every existing name is in the taken list, so a name already held by another
                // user gets a numbered suffix.
                username = NamingUtility.EnsureUniqueName(username, Users
                    .Select(x => x.Name)
                    .ToList());

                // Only name and hash are set here; visibility, permissions and actions come from
                // UserAccount's own defaults.
                var user = new UserAccount { Name = username, PasswordHash = passwordHash };
                Users.Add(user);

                SaveStore();

                // Unlike GetUsers, this hands back the stored instance itself.
                return user;
            }
        }

        public void UpdateUser(UserAccount user)
        {
            lock (Users)
            {
                // Looks up by Name, so a renamed account must be passed with its current name; an
                // unknown name throws InvalidOperationException from First.
                var loadedUser = Users.First(x => x.Name == user.Name);

                // Each field is copied only when the stored account's matching permission flag
                // allows it, and Name and PasswordHash are never touched here; for the support
                // account only IsEnabled can change.
                if (loadedUser.EnableCanRememberPasswordAllowed)
                    loadedUser.CanEnableRememberPassword = user.CanEnableRememberPassword;

                if (loadedUser.DisableAllowed)
                    loadedUser.IsEnabled = user.IsEnabled;

                if (loadedUser.ChangeVisibleAllowed)
                    loadedUser.IsVisible = user.IsVisible;

                // Copies into a new list so later changes to the caller's list do not reach the
                // stored account.
                if (loadedUser.ChangeActionsAllowed)
                    loadedUser.Actions = user.Actions.ToList();

                SaveStore();
            }
        }

        public void RenameUser(UserAccount user, string newUsername)
        {
            lock (Users)
            {
                // The account's own name is left out of the taken set, so renaming to its current
                // name is not treated as a clash.
                newUsername = NamingUtility.EnsureUniqueName(newUsername, Users
                    .Where(x => x.Name != user.Name)
                    .Select(x => x.Name));

                // Throws InvalidOperationException when the account is missing or RenameAllowed is
                // false, and in that case nothing is saved.
                Users
                    .First(x => x.Name == user.Name && x.RenameAllowed)
                    .Name = newUsername;

                SaveStore();
            }
        }

        public void ChangeUserPassword(string username, string oldPasswordHash, string newPasswordHash)
        {
            lock (Users)
            {
                // A missing account or PasswordChangeAllowed set to false throws
                // InvalidOperationException, and a wrong old hash throws LocalizableException; in
                // both cases nothing is changed or saved.
                var user = Users
                    .First(x => x.Name == username && x.PasswordChangeAllowed);

                if (user.PasswordHash != oldPasswordHash)
                    throw new LocalizableException("Change password failed");

                user.PasswordHash = newPasswordHash;

                SaveStore();
            }
        }

        public void DeleteUser(string username)
        {
            lock (Users)
            {
                // Throws when the account is missing or DeleteAllowed is false, which keeps the
                // support account from being deleted.
                var user = Users
                    .First(x => x.Name == username && x.DeleteAllowed);

                Users.Remove(user);

                // Keeps the stored default from naming an account that no longer exists.
                if (DefaultUserForAutomaticLogin == user?.Name)
                    DefaultUserForAutomaticLogin = null;

                SaveStore();
            }
        }

        public void SetDefaultIsAutomaticLoginEnabled(bool isEnabled)
        {
            lock (Users)
            {
                DefaultIsAutomaticLoginEnabled = isEnabled;
                SaveStore();
            }
        }

        public void SetDefaultUserForAutomaticLogin(string username)
        {
            lock (Users)
            {
                // Stores the name only when the account exists and allows it; otherwise First
                // throws and the previous default stays.
                DefaultUserForAutomaticLogin = Users
                    .First(x => x.Name == username && x.SetAsDefaultForAutomaticLoginAllowed)
                    .Name;

                SaveStore();
            }
        }

        /// <summary>
        /// MigrateStoreV1 calls this with Users already locked. It overwrites every field except
        /// IsEnabled, even on an existing Support account, gives the account all current Actions,
        /// and leaves DisableAllowed as its only permission.
        /// </summary>
        protected void EnsureSupportUser()
        {
            var supportUser = Users.FirstOrDefault(x => x.Name == SupportUserName);
            if (supportUser == null)
                Users.Add(supportUser = new UserAccount());

            supportUser.Name = SupportUserName;
            supportUser.PasswordHash = AuthenticationHelper.ConvertToHash(SupportUserPassword);
            supportUser.CanEnableRememberPassword = false;
            supportUser.IsVisible = false;
            supportUser.Actions = Actions.ToList();
            supportUser.DeleteAllowed = false;
            supportUser.RenameAllowed = false;
            supportUser.PasswordChangeAllowed = false;
            supportUser.EnableCanRememberPasswordAllowed = false;
            supportUser.DisableAllowed = true;
            supportUser.ChangeVisibleAllowed = false;
            supportUser.SetAsDefaultForAutomaticLoginAllowed = false;
            supportUser.ChangeActionsAllowed = false;
        }

        private bool TryLoadStore()
        {
            lock (Users)
            {
                try
                {
                    var store = AuthenticationStore.Load();

                    if (store == null)
                        return false;

                    // Actions are rebuilt first because the account loop below resolves
                    // identifiers against them.
                    Actions.Clear();
                    store.UserActions.ForEach(x => Actions.Add(new UserAction
                    {
                        Name = x.Name,
                        UniqueID = x.UniqueID
                    }));

                    Users.Clear();
                    store.UserAccounts.ForEach(x =>
                    {
                        // Actions are resolved against the stored actions loaded above;
                        // identifiers not among them are dropped.
                        Users.Add(new UserAccount
                        {
                            Name = x.Name,
                            PasswordHash = x.PasswordHash,
                            CanEnableRememberPassword = x.CanEnableRememberPassword,
                            IsEnabled = x.IsEnabled,
                            IsVisible = x.IsVisible,
                            Actions = Actions.Where(y => x.ActionIdentifiers.Contains(y.UniqueID)).ToList(),

                            DeleteAllowed = x.DeleteAllowed,
                            RenameAllowed = x.RenameAllowed,
                            PasswordChangeAllowed = x.PasswordChangeAllowed,
                            EnableCanRememberPasswordAllowed = x.EnableCanRememberPasswordAllowed,
                            DisableAllowed = x.DisableAllowed,
                            ChangeVisibleAllowed = x.ChangeVisibleAllowed,
                            SetAsDefaultForAutomaticLoginAllowed = x.SetAsDefaultForAutomaticLoginAllowed,
                            ChangeActionsAllowed = x.ChangeActionsAllowed
                        });
                    });

                    DefaultIsAutomaticLoginEnabled = store.DefaultIsAutomaticLoginEnabled;
                    DefaultUserForAutomaticLogin = store.DefaultUserForAutomaticLogin;
                }
                catch (Exception e)
                {
                    // Any failure is logged and reported as false, so Init falls back to
                    // migration.
                    Logger.Error(e);

                    return false;
                }

                return true;
            }
        }

        private void MigrateStoreV1()
        {
            lock (Users)
            {
                try
                {
                    var store = AuthenticationStoreV1.Load();

                    // With no v1 file either, nothing is changed or saved.
                    if (store == null)
                        return;

                    Users.Clear();
                    // Duplicate group IDs make ToDictionary throw; the catch logs this and the v1
                    // file stays in place.
                    var groupsById = store.UserGroups.ToDictionary(x => x.UniqueID);
                    store.UserAccounts.ForEach(x =>
                    {
                        // An account gets every known action that belongs to any of its groups,
                        // and group IDs missing from the dictionary contribute nothing. Actions is
                        // not read from the v1 data, so only entries already in Actions can be
                        // assigned.
                        Users.Add(new UserAccount
                        {
                            Name = x.UserName,
                            PasswordHash = x.PasswordHash == AuthenticationHelper.ConvertToHash(string.Empty) ? null : x.PasswordHash,
                            IsEnabled = x.IsEnabled,
                            Actions = Actions.Where(y => x.GroupIdentifiers.Any(z =>
                                    groupsById.TryGetValue(z, out var g) && g.ActionIdentifiers.Contains(y.UniqueID)))
                                .ToList()
                        });
                    });
                    // Adds or resets Support, then takes its IsEnabled from the v1
                    // InternalAccountsEnabled flag, which EnsureSupportUser leaves alone.
                    EnsureSupportUser();
                    Users.First(x => x.Name == SupportUserName).IsEnabled = store.InternalAccountsEnabled;

                    // The v1 file is deleted only after the v2 save returns, so a failed save
                    // leaves it for the next start.
                    SaveStore();
                    AuthenticationStoreV1.Delete();
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
        }

        private void SaveStore()
        {
            // Callers already hold this lock; C# locks are reentrant, so the nested lock does not
            // block.
            lock (Users)
            {
                // Until Init has created the store there is nothing to write to.
                if (AuthenticationStore == null)
                    return;

                // Actions are saved as UniqueIDs only; TryLoadStore maps them back through the
                // saved action list.
                var userAccounts = Users.Select(x => new Data.v2.UserAccountToken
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

                var userActions = Actions.Select(x => new Data.v2.UserActionToken
                {
                    Name = x.Name,
                    UniqueID = x.UniqueID
                }).ToList();

                var settings = new Data.v2.AuthenticationSettings
                {
                    UserAccounts = userAccounts,
                    UserActions = userActions,
                    DefaultIsAutomaticLoginEnabled = DefaultIsAutomaticLoginEnabled,
                    DefaultUserForAutomaticLogin = DefaultUserForAutomaticLogin
                };

                // The full settings are written on every call rather than just the change.
                AuthenticationStore.Save(settings);
            }
        }
    }
}
