/*
 * Exception that carries a message and, depending on the constructor used, an inner exception, the
 * Guid of the entity at fault, or a numeric error code.
 */
namespace CALREFEN.Driver.Positioning
{
    using System;

    /// <summary>
    ///  this exception is used as a wrapper for 3rd party library exceptions
    /// </summary>
    public class PositioningException : ApplicationException
    {
        /// <summary>
        /// Set only by the message-and-code constructor; otherwise it stays 0.
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// Set only by the three-argument constructor; otherwise it stays Guid.Empty.
        /// </summary>
        public Guid FaultEntityID { get; set; }

        public PositioningException(string message, Exception innerException, Guid entity)
            : base(message, innerException)
        {
            FaultEntityID = entity;
        }

        public PositioningException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public PositioningException(string message)
            : base(message)
        {
        }

        public PositioningException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

    }
}
