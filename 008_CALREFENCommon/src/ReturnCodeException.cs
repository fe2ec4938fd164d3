using System;

namespace CALREFEN.Common
{
    /// <summary>
    /// Exception thrown when executing a .NET command
    /// </summary>
    public class ReturnCodeException : Exception
    {
        /// <summary>
        /// Creates a new instance of a return code exception
        /// </summary>
        /// <param name="returnCode">The return code</param>
        public ReturnCodeException(int returnCode)
        {
            // Message keeps the base default text; the code is only available through ReturnCode.
            ReturnCode = returnCode;
        }

        /// <summary>
        /// Gets the return code
        /// </summary>
        public int ReturnCode { get; }
    }
}
