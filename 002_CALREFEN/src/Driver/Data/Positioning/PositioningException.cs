/*
 * Exception for positioning errors that can carry a numeric error code or the Guid of the entity
 * at fault. Each constructor sets at most one of them, so the other keeps its default of 0 or
 * Guid.Empty.
 */
using System;

namespace CALREFEN.Driver.Data.Positioning
{
    public class PositioningException : ApplicationException
    {
        public PositioningException(string message, Exception innerException, Guid entity) : base(message, innerException)
        {
            FaultEntityID = entity;
        }

        public PositioningException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public PositioningException(string message) : base(message)
        {
        }

        public PositioningException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; set; }

        public Guid FaultEntityID { get; set; }
    }
}
