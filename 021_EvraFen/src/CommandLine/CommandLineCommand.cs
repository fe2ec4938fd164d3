/*
 * Describes one command-line command: its names, help text, allowed parameter count, collected
 * parameters and a factory for its handler. Execute runs the handler only after availability,
 * parameter count and handler checks all pass, and turns every failure, including a thrown
 * exception, into false.
 */
using System;
using System.Collections.Generic;

namespace EvraFen.CommandLine
{
    public class CommandLineCommand
    {
        public string ShortName { get; set; }

        public string LongName { get; set; }

        public string Description { get; set; }

        public string ParameterExample { get; set; }

        /// <summary>
        /// Minimum of parameters.
        /// </summary>
        public uint MinParameter { get; set; }

        /// <summary>
        /// Maximum of parameters.
        /// </summary>
        public uint MaxParameter { get; set; }

        public List<string> Parameter { get; set; }

        public bool IsAvailable { get; set; }

        public bool ShowHelp { get; set; }

        public Func<CommandHandler> HandlerFunction { get; set; }

        public CommandLineManager CommandLineManager { get; set; }

        /// <summary>
        /// Parameter.Count is checked against the unsigned bounds inclusively. With the defaults of
        /// 0 and 0, only an empty parameter list is correct, so MaxParameter must be raised before
        /// a command can take arguments.
        /// </summary>
        public bool IsCorrect
        {
            get
            {
                if (Parameter.Count < MinParameter)
                    return false;

                if (Parameter.Count > MaxParameter)
                    return false;

                return true;
            }
        }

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

        public bool Execute()
        {
            if (!IsAvailable)
                return false;

            if (!IsCorrect)
                return false;

            if (HandlerFunction == null)
                return false;

            // The factory is called on every Execute, and a null result counts as failure.
            var handler = HandlerFunction();

            if (handler == null)
                return false;

            try
            {
                handler(this);
                return true;
            }
            catch (Exception ex)
            {
                // The exception is written to the console and is reported to the caller only
                // through the false result.
                Console.WriteLine(ex);
                return false;
            }
        }
    }
}
