/*
 * An exception type for parse failures whose three constructors pass the message and inner
 * exception on to Exception.
 */
using System;

namespace EvraFen.IniFile
{
    public class ParsingException : Exception
    {
        public ParsingException()
        {
        }

        public ParsingException(string msg) : base(msg)
        {
        }

        public ParsingException(string msg, Exception innerException) : base(msg, innerException)
        {
        }
    }
}
