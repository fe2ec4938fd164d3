/*
 * Carries an axis error to event handlers as a PositioningSystemError code, a message and an
 * exception, all three set by the constructor.
 */
using System;

using CALREFEN.Driver.Data.PositioningSystem;

namespace CALREFEN.Driver.Data.Positioning
{
    public class AxisErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the exception.
        /// </summary>
        /// <value>The exception.</value>
        public Exception Exception { get; set; }

        /// <summary>
        /// Unlike Exception, the code and message have protected setters, so handlers can read them
        /// but not replace them.
        /// </summary>
        public PositioningSystemError ErrorCode { get; protected set; }

        public string ErrorMessage { get; protected set; }

        public AxisErrorEventArgs(PositioningSystemError errorCode, string errorMessage, Exception exception)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            Exception = exception;
        }
    }
}
