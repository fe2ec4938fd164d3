/*
 * Declares what an authentication service offers: login and logout, read access to accounts,
 * actions and automatic-login defaults, and changes to accounts. Passwords cross this boundary
 * only as hashes.
 */
using System.Collections.Generic;
using CALREFEN.Toolkit.Authentication.Model;

namespace CALREFEN.Toolkit.Authentication
{
    public interface IAuthenticationService
    {
        AuthenticationResponse Login(string username, string passwordHash);
        void Logout(string username);
        List<UserAccount> GetUsers();
        List<UserAccount> GetVisibleUsers();
        List<UserAction> GetActions();
        bool GetDefaultIsAutomaticLoginEnabled();
        string GetDefaultUserForAutomaticLogin();
        bool HasInvisibleUsers();

        /// <summary>
        /// AuthenticationServiceBase implements each mutator below so that it saves after the
        /// change.
        /// </summary>
        UserAccount CreateUser(string username, string passwordHash);
        void ChangeUserPassword(string username, string oldPasswordHash, string newPasswordHash);
        void DeleteUser(string username);
        void UpdateUser(UserAccount user);
        void RenameUser(UserAccount user, string newUsername);
        void SetDefaultIsAutomaticLoginEnabled(bool isEnabled);
        void SetDefaultUserForAutomaticLogin(string username);
    }
}
