/*
 * Exception type for Excel file errors, carrying a message and, optionally, an inner exception.
 */
using System;

namespace EvraFen.VeltevikFile
{
    public class ExcelFileException : Exception
    {
        public ExcelFileException(string message)
            : base(message)
        {
        }

        public ExcelFileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
