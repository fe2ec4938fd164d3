/*
 * Wraps a failure for the application controller, keeping the wrapped exception's type name and
 * stack trace as plain strings along with a category and an error code. The wrapping constructors
 * append the inner message in brackets, so "Load failed" with inner "Timeout" becomes "Load failed
 * [Timeout]". StackTrace returns the captured inner trace instead of this exception's own.
 * GetObjectData and the protected constructor use the same four extra keys, so both must change
 * together.
 */
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Exceptions
{
    [Serializable]
    public class ApplicationControllerException : Exception
    {
        private readonly string _callStack;

        public ApplicationControllerException(string message)
            : base(message)
        {
            // With no inner exception the stored trace stays null, so StackTrace returns null, and
            // ErrorCode stays 0.
            Category = "Unknown";
        }

        public ApplicationControllerException(Exception innerException)
            : base(innerException.Message)
        {
            // Only the inner exception's text, trace and type name are copied; the base gets a
            // plain string, so InnerException remains unset.
            _callStack = innerException.StackTrace;
            ExceptionTypeName = innerException.GetType().Name;
            Category = "Unknown";
        }

        public ApplicationControllerException(string message, Exception innerException)
            : base($"{message} [{innerException.Message}]")
        {
            _callStack = innerException.StackTrace;
            ExceptionTypeName = innerException.GetType().Name;
            Category = "Unknown";
        }

        public ApplicationControllerException(string message, Exception innerException, string category)
            : base($"{message} [{innerException.Message}]")
        {
            _callStack = innerException.StackTrace;
            ExceptionTypeName = innerException.GetType().Name;
            Category = category;
        }

        public ApplicationControllerException(string message, Exception innerException, string category, int errorCode)
            : base($"{message} [{innerException.Message}]")
        {
            _callStack = innerException.StackTrace;
            ExceptionTypeName = innerException.GetType().Name;
            Category = category;
            ErrorCode = errorCode;
        }

        protected ApplicationControllerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _callStack = info.GetString("CallStack");
            Category = info.GetString("Category");
            // The key names and types must match those written in GetObjectData, or
            // deserialization fails.
            ErrorCode = info.GetInt32("ErrorCode");
            ExceptionTypeName = info.GetString("ExceptionTypeName");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Category", Category);
            info.AddValue("ErrorCode", ErrorCode);
            info.AddValue("CallStack", _callStack);
            info.AddValue("ExceptionTypeName", ExceptionTypeName);
        }

        public int ErrorCode { get; set; }
        public string Category { get; set; }
        public string ExceptionTypeName { get; private set; }

        public override string StackTrace => _callStack;
    }
}
