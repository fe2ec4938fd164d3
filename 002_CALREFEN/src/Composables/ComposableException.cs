/*
 * Exception for invalid composable configuration or link operations. The richer constructors
 * prefix the message with the composable's name, or with its GUID when the name is null, giving
 * "Invalid configuration at '<name>': <reason>".
 */
using System;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Composables
{
    [Serializable]
    public class ComposableException : DataServiceException
    {
        public ComposableException(string reason)
            : base(reason)
        {
        }

        public ComposableException(string reason, Guid guid)
            : base(reason, guid, null)
        {
        }

        public ComposableException(Guid guid, string reason, string composableName)
            : base(string.Format("Invalid configuration at '{0}': {1}", composableName ?? guid.ToString(), reason), guid, null)
        {
        }

        public ComposableException(Guid guid, string reason, string composableName, Exception innerException)
            : base(string.Format("Invalid configuration at '{0}': {1}", composableName ?? guid.ToString(), reason), guid, innerException)
        {
        }
    }
}
