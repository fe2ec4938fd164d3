/*
 * Holds one command-line command: its names, parameter limits, parsed arguments and handler. It
 * runs the handler only when the command was seen on the command line and its argument count fits
 * the limits. The constructor starts every command absent, with an empty parameter list and no
 * handler, so Execute returns false until a parser and a registration fill these in.
 */
using System;
using System.Collections.Generic;

namespace CALREFEN.Common.CommandLine
{
    /// <summary>
    /// Command line command (e.g. Save, Load)
    /// </summary>
    internal class CommandLineCommand
    {
        internal CommandLineCommand()
        {
            ShortName = string.Empty;
            LongName = string.Empty;
            Description = string.Empty;
            ParameterExample = string.Empty;
            MinParameter = 0;
            MaxParameter = 0;
            Parameter = new List<string>();
            IsAvailable = false;
            HandlerFunction = null;
            ShowHelp = true;
        }

        internal string ShortName { get; set; }

        internal string LongName { get; set; }

        internal string Description { get; set; }

        internal string ParameterExample { get; set; }

        internal uint MinParameter { get; set; }

        internal uint MaxParameter { get; set; }

        internal IList<string> Parameter { get; set; }

        internal bool IsAvailable { get; set; }

        internal bool ShowHelp { get; set; }

        internal Func<CommandHandler> HandlerFunction { get; set; }

        /// <summary>
        /// True when the number of collected parameters lies in the inclusive range MinParameter to
        /// MaxParameter. With both limits at 0, a single argument after the command already makes
        /// it false.
        /// </summary>
        internal bool IsCorrect
        {
            get
            {
                if (Parameter.Count < MinParameter)
                {
                    return false;
                }

                if (Parameter.Count > MaxParameter)
                {
                    return false;
                }

                return true;
            }
        }

        internal bool IsAvailableAndCorrect => (IsAvailable && IsCorrect);

        internal bool Execute()
        {
            if (!IsAvailable || !IsCorrect || HandlerFunction == null)
            {
                return false;
            }

            // The handler is fetched only now, through HandlerFunction; a null result counts as
            // "not executed" rather than as an error.
            var handler = HandlerFunction();
            if (handler == null)
            {
                return false;
            }

            // Handler exceptions are logged and rethrown, so CommandLineManager.Execute stops at
            // the first failing handler and returns no count.
            try
            {
                handler(this);
                return true;
            }
            catch (Exception e)
            {
                Logging.Logger.Error(e);
                throw;
            }
        }
    }
}
