/*
 * WCF service contract for logging users in and out, managing user accounts and the default
 * automatic-login settings. Every operation declares ApplicationControllerException as its fault
 * type, so a client can receive that exception as a typed fault. Passwords cross the contract only
 * as hash strings, never as plain text parameters.
 */
namespace CALREFEN.Toolkit.Authentication
{
    using CALREFEN.Exceptions;
    using CALREFEN.Toolkit.Authentication.Model;

    using System.Collections.Generic;
    using System.ServiceModel;

    /// <summary>
    /// WCF resolves the serializable known types at run time by calling the static GetKnownTypes
    /// method of ReflectionCache.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(CALREFEN.Common.Reflection.ReflectionCache))]
    public interface IAuthenticationService
    {
        /// <summary>
        /// Takes the username and a password hash; the outcome comes back as an
        /// AuthenticationResponse rather than as a fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        AuthenticationResponse Login(string username, string passwordHash);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void Logout(string username);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        List<UserAccount> GetUsers();

        /// <summary>
        /// Read side of the default automatic-login switch; SetDefaultIsAutomaticLoginEnabled
        /// writes it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        bool GetDefaultIsAutomaticLoginEnabled();

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        string GetDefaultUserForAutomaticLogin();

        /// <summary>
        /// Paired with HasInvisibleUsers, a client can list only visible accounts and still learn
        /// whether hidden ones exist.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        List<UserAccount> GetVisibleUsers();

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        bool HasInvisibleUsers();

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        List<UserAction> GetActions();

        /// <summary>
        /// Creates an account from a name and password hash and returns the resulting UserAccount.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        UserAccount CreateUser(string username, string passwordHash);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void UpdateUser(UserAccount user);

        /// <summary>
        /// Takes the account object and the new name separately, while UpdateUser takes only the
        /// account.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void RenameUser(UserAccount user, string newUsername);

        /// <summary>
        /// Both the old and the new password are passed as hashes, alongside the username.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void ChangeUserPassword(string username, string oldPasswordHash, string newPasswordHash);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void DeleteUser(string username);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void SetDefaultIsAutomaticLoginEnabled(bool isEnabled);

        /// <summary>
        /// Write side of GetDefaultUserForAutomaticLogin, identifying the user by name.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void SetDefaultUserForAutomaticLogin(string username);
    }
}
