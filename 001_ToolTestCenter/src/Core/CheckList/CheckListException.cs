/*
 * Exception thrown for ambiguous check list folders or files and invalid ids.
 */
using System;

namespace Tool.TestCenter.Core.CheckList
{
    public class CheckListException : Exception
    {
        public CheckListException(string message) : base(message)
        {
        }
    }
}
