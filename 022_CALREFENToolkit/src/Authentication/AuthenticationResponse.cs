/*
 * Carries the outcome of a login as a data contract: whether it succeeded, which error occurred,
 * and the account on success.
 */
using System.Runtime.Serialization;
using CALREFEN.Toolkit.Authentication.Model;

namespace CALREFEN.Toolkit.Authentication
{
    [DataContract]
    public class AuthenticationResponse
    {
        /// <summary>
        /// Login passes null for the user on every failure, and AuthenticationError.None on
        /// success.
        /// </summary>
        public AuthenticationResponse(bool success, AuthenticationError error, UserAccount authenticatedUser)
        {
            Success = success;
            Error = error;
            AuthenticatedUser = authenticatedUser;
        }

        public AuthenticationResponse()
        {
        }

        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public AuthenticationError Error { get; set; }

        [DataMember]
        public UserAccount AuthenticatedUser { get; set; }
    }
}
