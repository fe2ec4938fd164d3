using System;
using CALREFEN.Common;

namespace CALREFEN.Driver.Exceptions
{
    /// <summary>
    /// This exception is thrown, if any error occurs while
    /// doing the real measurement
    /// </summary>
    [Serializable]
    public class MeasurementRuntimeException : DataServiceException
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public MeasurementRuntimeException()
        {
        }

        /// <summary>
        /// This constructor does not take an unique ID, but only a reason.
        /// This is useful, if the happening is independent of any object.
        /// </summary>
        /// <param name="reason">A reason, e.g. a potential description of the failed action.</param>
        public MeasurementRuntimeException(string reason)
            : base(reason)
        {
        }

        /// <summary>
        /// Constructor with just a guid to specify the cause (component fo the exception is)
        /// </summary>
        /// <param name="guid">Unique id of the measurement component that caused the exception</param>
        public MeasurementRuntimeException(Guid guid)
            : base($"Error during measurement at '{guid}'", guid)
        {
        }

        /// <summary>
        /// Constructor with just a guid to specify the cause (component fo the exception is)
        /// </summary>
        /// <param name="guid">Unique id of the measurement component that caused the exception</param>
        /// <param name="reason">Reason for the exception</param>
        public MeasurementRuntimeException(Guid guid, string reason)
            : base($"Error during measurement at '{guid}': {reason}", guid)
        {
        }

        /// <summary>
        /// Constructor with just a guid to specify the cause (component fo the exception is)
        /// </summary>
        /// <param name="guid">Unique id of the measurement component that caused the exception</param>
        /// <param name="reason">Reason for the exception</param>
        /// <param name="name">Name of the measurement component that caused the exception</param>
        public MeasurementRuntimeException(Guid guid, string reason, string name) 
            : base($"Error during measurement at '{name ?? guid.ToString()}': {reason}", guid)
        {
        }
    }
}
