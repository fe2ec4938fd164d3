using System;

namespace CALREFEN.Composables
{
    /// <summary>
    /// Thrown when a composable can not be created from the provided path because of missing plugin
    /// </summary>
    [Serializable]
    public class NoDeviceForProfileException : ComposableException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reason">Reason of exception</param>
        public NoDeviceForProfileException(string reason) : base(reason)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reason">Reason of exception</param>
        /// <param name="guid">Profile GUID triggered the exception</param>
        public NoDeviceForProfileException(string reason, Guid guid) : base(reason, guid)
        {
        }
    }
}
