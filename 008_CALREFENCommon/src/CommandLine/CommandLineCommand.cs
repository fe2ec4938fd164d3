/*
 * Holds one command-line option: its names, help texts, the range of parameter counts it accepts
 * and a factory that supplies its handler. A parser fills Parameter and IsAvailable, and Execute
 * runs the handler only when the option was given with an accepted number of parameters.
 */
using System;
using System.Collections.Generic;

namespace CALREFEN.Common.CommandLine
{
    public class CommandLineCommand
    {
        public CommandLineCommand()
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

        public string ShortName { get; set; }

        public string LongName { get; set; }

        public string Description { get; set; }

        public string ParameterExample { get; set; }

        public uint MinParameter { get; set; }

        public uint MaxParameter { get; set; }

        public IList<string> Parameter { get; set; }

        public bool IsAvailable { get; set; }

        public bool ShowHelp { get; set; }

        public Func<CommandHandler> HandlerFunction { get; set; }

        /// <summary>
        /// True when the number of collected parameters lies between MinParameter and MaxParameter,
        /// both ends included. With both limits at their default of 0, a single parameter already
        /// makes the command incorrect.
        /// </summary>
        public bool IsCorrect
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

        public bool IsAvailableAndCorrect => IsAvailable && IsCorrect;

        /// <summary>
        /// Returns false without running anything when the command was not given, has a wrong
        /// parameter count or has no handler factory. The factory is called again on each run and
        /// may return null, which also gives false. A handler exception is logged and then rethrown
        /// to the caller.
        /// </summary>
        public bool Execute()
        {
            if (!IsAvailable || !IsCorrect || HandlerFunction == null)
            {
                return false;
            }

            var handler = HandlerFunction();
            if (handler == null)
            {
                return false;
            }

            try
            {
                handler(this);
                return true;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error(ex);
                throw;
            }
        }
    }
}
