using System;
using System.Collections.Generic;

namespace CALREFEN.Common.CommandLine
{
    #region command line support
    /// <summary>
    /// Command line manager class
    /// </summary>
    internal class CommandLineManager
    {
        /// <summary>
        /// Quotes, spaces and line breaks are stripped from both ends of every argument before it
        /// is matched.
        /// </summary>
        private static readonly char[] InvalidStartEndCharacters = {' ', '"', '\n', '\r'};

        /// <summary>
        /// Ctor
        /// </summary>
        internal CommandLineManager() : this(CommandMode.ShortAndLongCommandNames)
        {
        }

        /// <summary>
        /// Ctor
        /// </summary>
        internal CommandLineManager(CommandMode commandMode)
        {
            CommandMode = commandMode;
            Commands = new List<CommandLineCommand>();
        }

        /// <summary>
        /// All commands
        /// </summary>
        internal List<CommandLineCommand> Commands { get; }

        internal CommandMode CommandMode { get; }

        /// <summary>
        /// Adds a new command to the list of commands
        /// </summary>
        /// <param name="shortName">Short name (one character) of the command (e.g. A)</param>
        /// <param name="longName">Long name of the command (e.g. Abc)</param>
        /// <param name="description">Description of the command</param>
        /// <param name="commandHandler">Function to handle command</param>
        internal CommandLineCommand AddCommand(string shortName, string longName, string description,
            CommandHandler commandHandler, bool showHelp = true)
        {
            return AddCommand(shortName, longName, description, string.Empty, 0, 0, () => commandHandler, showHelp);
        }

        /// <summary>
        /// Adds a new command to the list of commands
        /// </summary>
        /// <param name="shortName">Short name (one character) of the command (e.g. A)</param>
        /// <param name="longName">Long name of the command (e.g. Abc)</param>
        /// <param name="description">Description of the command</param>
        /// <param name="getHandlerFunc">Function returning the handler of the command</param>
        internal CommandLineCommand AddCommand(string shortName, string longName, string description,
            Func<CommandHandler> getHandlerFunc, bool showHelp = true)
        {
            return AddCommand(shortName, longName, description, string.Empty, 0, 0, getHandlerFunc, showHelp);
        }

        /// <summary>
        /// Adds a new command to the list of commands
        /// </summary>
        /// <param name="shortName">Short name (one character) of the command (e.g. A)</param>
        /// <param name="longName">Long name of the command (e.g. Abc)</param>
        /// <param name="description">Description of the command</param>
        /// <param name="parameterExample">Example of a parameter (shown in verbose command line help)</param>
        /// <param name="parameterCount">Amount of parameters for the command</param>
        /// <param name="commandHandler">Function to handle command</param>
        internal CommandLineCommand AddCommand(string shortName, string longName, string description,
            string parameterExample, uint parameterCount, CommandHandler commandHandler, bool showHelp = true)
        {
            return AddCommand(shortName, longName, description, parameterExample, parameterCount, parameterCount,
                () => commandHandler, showHelp);
        }

        /// <summary>
        /// Adds a new command to the list of commands
        /// </summary>
        /// <param name="shortName">Short name (one character) of the command (e.g. A)</param>
        /// <param name="longName">Long name of the command (e.g. Abc)</param>
        /// <param name="description">Description of the command</param>
        /// <param name="parameterExample">Example of a parameter (shown in verbose command line help)</param>
        /// <param name="parameterCount">Amount of parameters for the command</param>
        /// <param name="getHandlerFunc">Function returning the handler of the command</param>
        internal CommandLineCommand AddCommand(string shortName, string longName, string description,
            string parameterExample, uint parameterCount, Func<CommandHandler> getHandlerFunc, bool showHelp = true)
        {
            return AddCommand(shortName, longName, description, parameterExample, parameterCount, parameterCount,
                getHandlerFunc, showHelp);
        }

        /// <summary>
        /// Adds a new command to the list of commands
        /// </summary>
        /// <param name="shortName">Short name (one character) of the command (e.g. A)</param>
        /// <param name="longName">Long name of the command (e.g. Abc)</param>
        /// <param name="description">Description of the command</param>
        /// <param name="parameterExample">Example of a parameter (shown in verbose command line help)</param>
        /// <param name="minParameter">Minimun amount of parameters for the command</param>
        /// <param name="maxParameter">Maximum amount of parameters for the command</param>
        /// <param name="commandHandler">Function to handle command</param>
        internal CommandLineCommand AddCommand(string shortName, string longName, string description,
            string parameterExample, uint minParameter, uint maxParameter, CommandHandler commandHandler,
            bool showHelp = true)
        {
            return AddCommand(shortName, longName, description, parameterExample, minParameter, maxParameter,
                () => commandHandler, showHelp);
        }

        /// <summary>
        /// Adds a new command to the list of commands
        /// </summary>
        /// <param name="shortName">Short name (one character) of the command (e.g. A)</param>
        /// <param name="longName">Long name of the command (e.g. Abc)</param>
        /// <param name="description">Description of the command</param>
        /// <param name="parameterExample">Example of a parameter (shown in verbose command line help)</param>
        /// <param name="minParameter">Minimun amount of parameters for the command</param>
        /// <param name="maxParameter">Maximum amount of parameters for the command</param>
        /// <param name="getHandlerFunc">Function returning the handler of the command</param>
        internal CommandLineCommand AddCommand(string shortName, string longName, string description,
            string parameterExample, uint minParameter, uint maxParameter, Func<CommandHandler> getHandlerFunc,
            bool showHelp = true)
        {
            // Names must be unique across short and long names together, because lookup matches
            // either one without regard to case.
            if (string.IsNullOrWhiteSpace(shortName))
            {
                throw new ArgumentNullException(nameof(shortName));
            }

            if (shortName.Length != 1)
            {
                throw new ArgumentException("Only one character allowed for the short name.");
            }

            if (string.IsNullOrWhiteSpace(longName))
            {
                throw new ArgumentNullException(nameof(longName));
            }

            if (string.IsNullOrWhiteSpace(description))
            {
                throw new ArgumentNullException(nameof(description));
            }

            // A short name equal to some other command's long name also counts as a clash.
            if (GetCommand(shortName) != null || GetCommand(longName) != null)
            {
                throw new ArgumentException($"Command '{longName}' ('{shortName}') already registered");
            }

            var command = new CommandLineCommand
            {
                ShortName = shortName,
                LongName = longName,
                Description = description,
                ParameterExample = parameterExample,
                MinParameter = minParameter,
                MaxParameter = maxParameter,
                ShowHelp = showHelp,
                HandlerFunction = getHandlerFunc
            };
            Commands.Add(command);
            return command;
        }

        /// <summary>
        /// Parses the command line
        /// </summary>
        internal void Parse()
        {
            // GetCommandLineArgs includes the program path first; it becomes a parameter only if a
            // command precedes it, which it cannot.
            Parse(Environment.GetCommandLineArgs());
        }

        /// <summary>
        /// Parses the given arguments
        /// </summary>
        /// <param name="args">Arguments to parse</param>
        internal void Parse(string[] args)
        {
            // State from any earlier parse is reset, so Parse can be called again.
            foreach (var commandLineCommand in Commands)
            {
                commandLineCommand.IsAvailable = false;
                commandLineCommand.Parameter.Clear();
            }

            CommandLineCommand currentCommand = null;
            foreach (var arg in args)
            {
                var currentArg = arg.Trim(InvalidStartEndCharacters);
                // Both "-", "--" and "/" are accepted as prefixes in every command mode.
                if (currentArg.StartsWith("-") || currentArg.StartsWith("/"))
                {
                    var commandName = currentArg.Substring(currentArg.StartsWith("--") ? 2 : 1);
                    if (!string.IsNullOrWhiteSpace(commandName))
                    {
                        // An unknown name sets currentCommand to null, so the parameters that
                        // follow are dropped instead of going to the previous command.
                        currentCommand = GetCommand(commandName);
                        if (currentCommand != null)
                        {
                            currentCommand.IsAvailable = true;
                        }
                    }
                }
                else
                {
                    // Values that come before any command are discarded.
                    currentCommand?.Parameter.Add(currentArg);
                }
            }
        }

        /// <summary>
        /// Runs every command that was given, in registration order, and returns how many handlers
        /// ran.
        /// </summary>
        internal int Execute()
        {
            int handlerCounter = 0;
            foreach (var commandLineCommand in Commands)
            {
                if (commandLineCommand.Execute())
                {
                    handlerCounter++;
                }
            }

            return handlerCounter;
        }

        /// <summary>
        /// Gets the command by the (case-insensitive) name (currently only returns exact matches)
        /// </summary>
        /// <param name="name">(Short or long) name of the command to find</param>
        /// <returns>The command matching the name given or null if no match found</returns>
        private CommandLineCommand GetCommand(string name)
        {
            foreach (var commandLineCommand in Commands)
            {
                // An exact match only, ignoring case; the first registered command wins.
                if (string.Compare(commandLineCommand.ShortName, name, StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(commandLineCommand.LongName, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return commandLineCommand;
                }
            }

            return null;
        }
    }
    #endregion
}
