using CALREFEN.Common.Reflection;
using CALREFEN.Toolkit.Authentication.Model;
using System.Collections.Generic;
using System.ServiceModel;

namespace CALREFEN.Toolkit.Authentication
{
    /// <summary>
    /// Defines the contract for the authentication service which provides methods to authenticate users internaly or with network services
    /// </summary>
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof (ReflectionCache))]
    public interface IAuthenticationService
    {
        /// <summary>
        /// Login a user on the authentication server.
        /// </summary>
        /// <param name="username"> Username of the user trying to log in </param>
        /// <param name="passwordHash"> The password hash for authenticating this user </param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        AuthenticationResponse Login(string username, string passwordHash);

        /// <summary>
        /// Logout a user on the authentication server.
        /// </summary>
        /// <param name="username"> Username of the user trying to log out </param>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void Logout(string username);

        /// <summary>
        /// Gets all useraccounts from the service.
        /// </summary>
        /// <returns>All available useraccounts.</returns>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        List<UserAccount> GetUsers();

        /// <summary>
        /// Gets flag indicating whether automatic login should be used or not.
        /// </summary>
        /// <returns>True if automatic login is to be used, false otherwise.</returns>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        bool GetDefaultIsAutomaticLoginEnabled();

        /// <summary>
        /// The username of the useraccount which is to be used for automatic login.
        /// </summary>
        /// <returns>Username used for automatic login</returns>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        string GetDefaultUserForAutomaticLogin();

        /// <summary>
        /// Gets all visible useraccounts from the service.
        /// </summary>
        /// <returns>All visible useraccounts.</returns>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        List<UserAccount> GetVisibleUsers();

        /// <summary>
        /// Tells if invisible users exist
        /// </summary>
        /// <returns>True if invisible users exist</returns>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        bool HasInvisibleUsers();

        /// <summary>
        /// Gets all useractions from the service.
        /// </summary>
        /// <returns>All available useractions.</returns>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        List<UserAction> GetActions();


        /// <summary>
        /// Creates a useraccount on the service.
        /// </summary>
        /// <param name="username">Name of the user to be created.</param>
        /// <param name="passwordHash">Passwordhash of the user to be created.</param>
        /// <returns>Created user.</returns>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        UserAccount CreateUser(string username, string passwordHash);

        /// <summary>
        /// Updates a given user on the service.
        /// </summary>
        /// <param name="user">The user to be updated.</param>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void UpdateUser(UserAccount user);

        /// <summary>
        /// Renames the given user on the service.
        /// </summary>
        /// <param name="user">The useraccount to be updated.</param>
        /// <param name="newUsername">The new username to be used.</param>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void RenameUser(UserAccount user, string newUsername);

        /// <summary>
        /// Changes the password of a given user on the service.
        /// </summary>
        /// <param name="username">The user name of the useraccount which should be updated.</param>
        /// <param name="oldPasswordHash">The passwordhash of the useraccount before changing.</param>
        /// <param name="newPasswordHash">The new passwordhash of the useraccount.</param>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void ChangeUserPassword(string username, string oldPasswordHash, string newPasswordHash);

        /// <summary>
        /// Deletes a given user on the authentication service.
        /// </summary>
        /// <param name="username">The user to be deleted.</param>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void DeleteUser(string username);

        /// <summary>
        /// Enables or disables automatic login.
        /// </summary>
        /// <param name="isEnabled">The flag to be used to enable or disable automatic login.</param>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void SetDefaultIsAutomaticLoginEnabled(bool isEnabled);

        /// <summary>
        /// Sets the username of the user to be used for automatic login.
        /// </summary>
        /// <param name="username">The name of the user to be used for automatic login.</param>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void SetDefaultUserForAutomaticLogin(string username);
    }
}
