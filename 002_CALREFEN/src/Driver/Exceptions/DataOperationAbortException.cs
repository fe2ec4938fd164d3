using System;

namespace CALREFEN.Driver.Exceptions
{
    /// <summary>
    /// This exception is thrown, if an user operation is aborted
    /// from a data operation with reference
    /// </summary>
    public class DataOperationAbortException : DataServiceException
    {
        /// <summary>
        /// Constructor taking an info (reason) and a potential running process, which shall be aborted.
        /// This is for internal use.
        /// </summary>
        /// <param name="info">The reason for this error and the information for the end user.</param>
        /// <param name="processID">The potential running task process, which was aborted.</param>
        /// <param name="targetChannel">The target channel, which caused this exception.</param>
        public DataOperationAbortException(string info, Guid processID, Guid targetChannel)
            : base(info, processID, targetChannel)
        {
        }
    }
}
