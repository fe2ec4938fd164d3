/*
 * Carries the outcome of a login attempt: a success flag, an error code and, on success, the
 * matched account. All three are data members for data-contract serialization.
 */
using System.Runtime.Serialization;
using CALREFEN.Toolkit.Authentication.Model;

namespace CALREFEN.Toolkit.Authentication
{
    [DataContract]
    public class AuthenticationResponse
    {
        public AuthenticationResponse(bool success, AuthenticationError error, UserAccount authenticatedUser)
        {
            this.Success = success;
            this.Error = error;
            this.AuthenticatedUser = authenticatedUser;
        }

        /// <summary>
        /// Leaves every property at its default, so a deserializer can create the object before
        /// filling it.
        /// </summary>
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
