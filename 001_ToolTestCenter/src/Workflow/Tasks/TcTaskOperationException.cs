/*
 * Defines the exception the workflow tasks throw on failure. It pairs a TcTaskErrorNumber with
 * either localizable text or a plain message, and the localizable form can also take an inner
 * exception.
 */
using CALREFEN.Babel;

namespace Tool.TestCenter.Workflow.Tasks
{
    public class TcTaskOperationException : LocalizableException
    {
        public TcTaskErrorNumber ErrorNumber { get; }

        public TcTaskOperationException(TcTaskErrorNumber errorNumber, LocalizableText localizableText)
            : base(localizableText)
        { ErrorNumber = errorNumber; }

        public TcTaskOperationException(TcTaskErrorNumber errorNumber, string message)
            : base(message)
        { ErrorNumber = errorNumber; }

        public TcTaskOperationException(TcTaskErrorNumber errorNumber, LocalizableText localizableText, Exception innerException)
            : base(localizableText, innerException)
        { ErrorNumber = errorNumber; }
    }
}
