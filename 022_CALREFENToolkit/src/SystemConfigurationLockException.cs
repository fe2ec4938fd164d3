using CALREFEN.Babel;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Is thrown when a call want to manipulate the <see cref="ISystemConfigurationService"/>.
    /// <remarks>Application of the new configuration can be done without an active locking.</remarks>
    /// </summary>
    public class SystemConfigurationLockException : LocalizableException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemConfigurationLockException"/> class.
        /// </summary>
        public SystemConfigurationLockException() : base(Babel.StringExtensions.ToLocalizableText("SystemConfigurationLockExceptionMessage"))
        {
        }
    }
}
