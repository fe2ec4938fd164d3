using System.ComponentModel;

namespace CALREFEN.Toolkit.Authentication
{
    /// <summary>
    /// Errors that may occur during authentication.
    /// </summary>
    public enum AuthenticationError
    {
        /// <summary>
        /// No error.
        /// </summary>
        [Description("")]
        None = 0,

        /// <summary>
        /// The user is already logged in.
        /// </summary>
        [Description("AlreadyLoggedIn")]
        AlreadyLoggedIn = 1,

        /// <summary>
        /// The user is not known.
        /// </summary>
        [Description("UnknownUser")]
        UnknownUser = 2,

        /// <summary>
        /// The given credentials are wrong.
        /// </summary>
        [Description("WrongCredentials")]
        WrongCredentials = 3,

        /// <summary>
        /// The user is disabled.
        /// </summary>
        [Description("UserDisabled")]
        UserDisabled = 4
    }
}
