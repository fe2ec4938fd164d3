/*
 * Registers command-line options and matches program arguments against them. Every AddCommand
 * overload funnels into one method that checks the names and builds a CommandLineCommand. Parse
 * resets every command, marks the commands named in the arguments as available and attaches the
 * plain arguments that follow to them as parameters. Execute then runs the registered commands in
 * order of registration. Parse has to come before Execute, because Execute acts only on what the
 * last Parse recorded.
 */
using System;
using System.Collections.Generic;

namespace CALREFEN.Common.CommandLine
{
    public class CommandLineManager
    {
        public CommandLineManager() : this(CommandMode.ShortAndLongCommandNames)
        {
        }

        public CommandLineManager(CommandMode commandMode)
        {
            CommandMode = commandMode;
            Commands = new List<CommandLineCommand>();
        }

        public List<CommandLineCommand> Commands { get; }

        public CommandMode CommandMode { get; }

        /// <summary>
        /// Overloads without a parameter count register a command that takes no parameters. A plain
        /// handler is wrapped in a lambda that returns it, so it can be stored as a factory.
        /// </summary>
        public CommandLineCommand AddCommand(string shortName, string longName, string description, CommandHandler commandHandler, bool showHelp = true)
        {
            return AddCommand(shortName, longName, description, string.Empty, 0, 0, () => commandHandler, showHelp);
        }

        public CommandLineCommand AddCommand(string shortName, string longName, string description, Func<CommandHandler> getHandlerFunc, bool showHelp = true)
        {
            return AddCommand(shortName, longName, description, string.Empty, 0, 0, getHandlerFunc, showHelp);
        }

        /// <summary>
        /// Overloads with a single count set both the minimum and the maximum to it, so the command
        /// needs exactly that many parameters.
        /// </summary>
        public CommandLineCommand AddCommand(string shortName, string longName, string description, string parameterExample, uint parameterCount, CommandHandler commandHandler, bool showHelp = true)
        {
            return AddCommand(shortName, longName, description, parameterExample, parameterCount, parameterCount, () => commandHandler, showHelp);
        }

        public CommandLineCommand AddCommand(string shortName, string longName, string description, string parameterExample, uint parameterCount, Func<CommandHandler> getHandlerFunc, bool showHelp = true)
        {
            return AddCommand(shortName, longName, description, parameterExample, parameterCount, parameterCount, getHandlerFunc, showHelp);
        }

        public CommandLineCommand AddCommand(string shortName, string longName, string description, string parameterExample, uint minParameter, uint maxParameter, CommandHandler commandHandler, bool showHelp = true)
        {
            return AddCommand(shortName, longName, description, parameterExample, minParameter, maxParameter, () => commandHandler, showHelp);
        }

        /// <summary>
        /// Rejects a short name that is blank or longer than three characters, a blank long name or
        /// description, and any name that another command already uses as its short or long name,
        /// ignoring case. For example, short name "v" is refused when an existing command has the
        /// long name "V".
        /// </summary>
        public CommandLineCommand AddCommand(string shortName, string longName, string description, string parameterExample, uint minParameter, uint maxParameter, Func<CommandHandler> getHandlerFunc, bool showHelp = true)
        {
            if (string.IsNullOrWhiteSpace(shortName))
            {
                throw new ArgumentNullException(nameof(shortName));
            }

            if (shortName.Length > 3)
            {
                throw new ArgumentException("Only up to 3 character allowed for the short name.");
            }

            if (string.IsNullOrWhiteSpace(longName))
            {
                throw new ArgumentNullException(nameof(longName));
            }

            if (string.IsNullOrWhiteSpace(description))
            {
                throw new ArgumentNullException(nameof(description));
            }

            if (GetCommand(shortName) != null || GetCommand(longName) != null)
            {
                throw new ArgumentException("Command '" + longName + "' ('" + shortName + "') already registered");
            }

            var command = new CommandLineCommand()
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
        /// Uses the process arguments from Environment.GetCommandLineArgs, whose first element is
        /// the program path.
        /// </summary>
        public virtual void Parse() => Parse(Environment.GetCommandLineArgs());

        /// <summary>
        /// Spaces, quotes and line breaks are trimmed from both ends of every argument before it is
        /// inspected.
        /// </summary>
        private static readonly char[] InvalidStartEndCharacters = { ' ', '"', '\n', '\r', };
        public void Parse(string[] args)
        {
            // Clearing the state first keeps repeated calls independent: a command found by an
            // earlier Parse is not available afterwards unless it is named again.
            foreach (var command in Commands)
            {
                command.IsAvailable = false;
                command.Parameter.Clear();
            }

            CommandLineCommand currentCommand = null;
            foreach (var arg in args)
            {
                var a = arg.Trim(InvalidStartEndCharacters);

                if (a.StartsWith("-") || a.StartsWith("/"))
                {
                    // "--name" and "-name" both yield "name". "/name" also yields "name", because
                    // the one-character prefix length strips the slash as well. Either form
                    // matches short or long names, whatever the CommandMode.
                    var prefix = a.StartsWith("--") ? $"--" : $"-";
                    string commandName = a.Substring(prefix.Length);
                    // A bare "-", "--" or "/" is skipped and leaves the current command unchanged.
                    if (string.IsNullOrWhiteSpace(commandName))
                    {
                        continue;
                    }

                    // An unknown name sets the current command to null, so plain arguments after
                    // it are dropped instead of being added to the command before it.
                    currentCommand = GetCommand(commandName);
                    if (currentCommand != null)
                    {
                        currentCommand.IsAvailable = true;
                    }
                }
                else
                {
                    // Plain arguments before the first recognised command are discarded. A command
                    // named twice appends to the parameters it already has.
                    currentCommand?.Parameter.Add(a);
                }
            }
        }

        /// <summary>
        /// Returns how many commands actually ran. A handler that throws ends the loop, so the
        /// commands after it do not run.
        /// </summary>
        public virtual int Execute()
        {
            int executed = 0;
            foreach (var command in Commands)
            {
                if (command.Execute())
                {
                    executed++;
                }
            }
            return executed;
        }

        /// <summary>
        /// Linear search that compares short and long names ordinally, ignoring case. It returns
        /// the first match in registration order, or null.
        /// </summary>
        private CommandLineCommand GetCommand(string name)
        {
            foreach (var command in Commands)
            {
                if (string.Compare(command.ShortName, name, StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(command.LongName, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return command;
                }
            }
            return null;
        }
    }
}
