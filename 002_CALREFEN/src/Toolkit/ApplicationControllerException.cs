/*
 * Serializable exception that flattens a wrapped exception instead of chaining it: the
 * constructors copy the inner exception's message, stack trace and type name, while InnerException
 * stays unset. Category defaults to Unknown and ErrorCode to zero unless given. GetObjectData and
 * the serialization constructor must use the same four keys, CallStack, Category, ErrorCode and
 * ExceptionTypeName, for a round trip to restore them.
 */
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit
{
    [Serializable]
    public class ApplicationControllerException : Exception
    {
        #region Constructors

        public ApplicationControllerException(string message) : base(message)
        {
            Category = "Unknown";
        }

        /// <summary>
        /// innerException must not be null; its Message is read while calling the base constructor.
        /// </summary>
        public ApplicationControllerException(Exception innerException) : base(innerException.Message)
        {
            _callStack = innerException.StackTrace;
            ExceptionTypeName = innerException.GetType().Name;
            Category = "Unknown";
        }

        /// <summary>
        /// The message combines both texts, e.g. Load failed with inner File missing gives Load
        /// failed [File missing].
        /// </summary>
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
            ErrorCode = info.GetInt32("ErrorCode");
            ExceptionTypeName = info.GetString("ExceptionTypeName");
        }

        #endregion

        #region Methods

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Category", Category);
            info.AddValue("ErrorCode", ErrorCode);
            info.AddValue("CallStack", _callStack);
            info.AddValue("ExceptionTypeName", ExceptionTypeName);
        }

        #endregion

        #region Properties

        public int ErrorCode { get; set; }
        public string Category { get; set; }

        /// <summary>
        /// Name of the wrapped exception's runtime type, without namespace; null for the
        /// message-only constructor.
        /// </summary>
        public string ExceptionTypeName { get; private set; }

        /// <summary>
        /// Reports the wrapped exception's stack trace, not where this one was thrown; null when
        /// built from a message only.
        /// </summary>
        public override string StackTrace => _callStack;

        #endregion

        #region Private fields

        private readonly string _callStack;

        #endregion
    }
}
