/*
 * Exception type that carries only a caller-supplied message to its base.
 */
using System;

namespace CALREFEN.IO.Wifi
{
    class InvalidOperationModeException : Exception
    {
        public InvalidOperationModeException(String message) : base(message)
        {
        }
    }
}
