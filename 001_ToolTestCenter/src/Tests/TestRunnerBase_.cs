/*
 * Base for test runners: subclasses implement Execute and report through LogInfo, LogWarn and
 * LogError. These localize the message key with its parameters and log it under the runner's class
 * name unless a context is given. Warnings and errors also store the unlocalized key and
 * parameters, so GetLastErrorMsg returns the latest one. HandleError logs raw text and throws
 * TestRunnerException.
 */
namespace Tool.TestCenter.Tests
{
    using System;
    using global::Tool.TestCenter.Core.Logging;
    using CALREFEN.Babel;

    public abstract class TestRunnerBase
    {
        #region constructor
        protected TestRunnerBase()
        {
            // Until the first warning or error, GetLastErrorMsg returns an empty message and null
            // parameters.
            _lastErrorMsg = string.Empty;
            _lastErrorParams = null;
        }
        #endregion

        #region fields

        private string _lastErrorMsg;
        private string[] _lastErrorParams;

        #endregion

        #region methods

        public abstract bool Execute();

        protected void LogInfo(string msg, string[] msgParams = null, string context = null)
        {
            if (context == null)
            {
                context = DefaultContext;
            }

            TcLog4NetWrapper.LogInfo(new LocalizableText(msg, msgParams).Localize(), context);
        }

        protected void LogWarn(string msg, string[] msgParams = null, string context = null)
        {
            if (context == null)
            {
                context = DefaultContext;
            }

            // Keeps the key and parameters, not the localized text; a later warning or error
            // overwrites them.
            _lastErrorMsg = msg;
            _lastErrorParams = msgParams;

            TcLog4NetWrapper.LogWarn(new LocalizableText(msg, msgParams).Localize(), context);
        }

        protected void LogError(string msg, string[] msgParams = null, string context = null)
        {
            if (context == null)
            {
                context = DefaultContext;
            }

            _lastErrorMsg = msg;
            _lastErrorParams = msgParams;

            TcLog4NetWrapper.LogError(new LocalizableText(msg, msgParams).Localize(), context);
        }
        
        private string DefaultContext => this.GetType().Name;


        public (string, string[]) GetLastErrorMsg()
        {
            return (_lastErrorMsg, _lastErrorParams);
        }

        public virtual void HandleError(string msg)
        {
            // The text is logged as given, without localization, and is not recorded for
            // GetLastErrorMsg.
            TcLog4NetWrapper.LogError(msg, this.GetType().Name);
            throw new TestRunnerException(msg);
        }
        #endregion
    }

    public class TestRunnerException : Exception
    {
        public TestRunnerException(string message) : base(message)
        { }
    }
}
