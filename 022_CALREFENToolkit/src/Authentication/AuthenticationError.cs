namespace CALREFEN.Toolkit.Authentication
{
    using System.ComponentModel;

    /// <summary>
    /// None is explicitly 0, so a default-initialized value means no error.
    /// </summary>
    public enum AuthenticationError
    {
        /// <summary>
        /// The empty description keeps None from producing any message text.
        /// </summary>
        [Description("")]
        None = 0,

        [Description("AlreadyLoggedIn")]
        AlreadyLoggedIn,

        [Description("UnknownUser")]
        UnknownUser,

        [Description("WrongCredentials")]
        WrongCredentials,

        [Description("UserDisabled")]
        UserDisabled,

        /// <summary>
        /// The name the login page compares a response with; the same value and text as None.
        /// </summary>
        [Description("")]
        NoError = None
    }
}
