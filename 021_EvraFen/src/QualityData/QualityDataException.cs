/*
 * Declares the exception type for quality data errors, carrying a message and optionally the
 * exception that caused it.
 */
using System;

namespace EvraFen.QualityData
{
    public class QualityDataException : Exception
    {
        public QualityDataException(string message) : base(message)
        {
        }

        public QualityDataException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
