/*
 * Registers command-line commands, parses an argument array into them and renders help text from
 * them. AddCommand checks the names and rejects duplicates, and Parse then clears every command's
 * state, marks each command it finds and collects the plain values that follow it as that
 * command's parameters. GetActiveCommand, GetActiveCommandCount, GetCommandErrors and
 * ExecuteCommands read that state afterwards, so they reflect only the most recent Parse.
 * GetCompactHelp and GetLongHelp lay out the registered commands according to CommandMode and wrap
 * their descriptions through WordWrap and BreakLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace EvraFen.CommandLine
{
	public class CommandLineManager
	{

		#region *** Constructors ***
		public CommandLineManager()
			: this(null, CommandMode.ShortAndLongCommandNames)
		{

		}

		public CommandLineManager(CommandMode commandMode)
			: this(null, commandMode)
		{

		}

		public CommandLineManager(string[] commandLine, CommandMode commandMode)
		{
			// A null array falls back to Environment.GetCommandLineArgs(), which also holds the
			// program path as its first element.
			CommandLine = commandLine ?? Environment.GetCommandLineArgs();
			CommandMode = commandMode;
			Commands = new List<CommandLineCommand>();
		}
		#endregion

		#region *** Create commands ***
		public CommandLineCommand AddCommand(string shortName, string longName, string description, CommandHandler commandHandler, bool showHelp = true)
		{
			// A command without parameters gets an empty example, which both help methods skip,
			// and zero for both parameter bounds. The handler is wrapped in a lambda so that every
			// overload ends in the Func-based one.
			return AddCommand(shortName, longName, description, string.Empty, 0, 0, () => commandHandler, showHelp);
		}

		public CommandLineCommand AddCommand(string shortName, string longName, string description, Func<CommandHandler> getHandlerFunc, bool showHelp = true)
		{
			return AddCommand(shortName, longName, description, string.Empty, 0, 0, getHandlerFunc, showHelp);
		}


		public CommandLineCommand AddCommand(string shortName, string longName, string description, string parameterExample, uint parameterCount, CommandHandler commandHandler, bool showHelp = true)
		{
			// A single parameterCount becomes both the minimum and the maximum, so the two bounds
			// are equal.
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

		public CommandLineCommand AddCommand(string shortName, string longName, string description, string parameterExample, uint minParameter, uint maxParameter, Func<CommandHandler> getHandlerFunc, bool showHelp = true)
		{
			if (string.IsNullOrWhiteSpace(shortName))
			{
				throw new ArgumentNullException("shortName");
			}
			// The short name must be exactly one character, but Parse accepts it after -, -- or /
			// alike.
			if (shortName.Length != 1)
			{
				throw new ArgumentException("Only one character allowed for the short name.");
			}
			if (string.IsNullOrWhiteSpace(longName))
			{
				throw new ArgumentNullException("longName");
			}
			if (string.IsNullOrWhiteSpace(description))
			{
				throw new ArgumentNullException("description");
			}

			// GetCommand matches either name of every registered command and ignores case. With
			// h/help registered, adding H/hold throws, and so does adding q/H, because the new
			// long name H equals the old short name h.
			if (GetCommand(shortName) != null || GetCommand(longName) != null)
			{
				// The message shows the long name first and the short name in parentheses.
				throw new ArgumentException(string.Format("Command '{1}' ('{0}') already registered", shortName, longName));
			}

			CommandLineCommand commandLineCommand = new CommandLineCommand();
			commandLineCommand.ShortName = shortName;
			commandLineCommand.LongName = longName;
			commandLineCommand.Description = description;
			commandLineCommand.ParameterExample = parameterExample;
			commandLineCommand.MinParameter = minParameter;
			commandLineCommand.MaxParameter = maxParameter;
			commandLineCommand.ShowHelp = showHelp;
			// The factory is stored here without being called.
			commandLineCommand.HandlerFunction = getHandlerFunc;
			commandLineCommand.CommandLineManager = this;
			Commands.Add(commandLineCommand);

			return commandLineCommand;
		}
		#endregion

		#region *** Properties ***
		/// <summary>
		/// Holds the arguments given at construction, which the parameterless Parse uses.
		/// </summary>
		private string[] CommandLine
		{
			get; set;
		}

		/// <summary>
		/// Keeps registration order; lookup, execution and both help texts walk this list in that
		/// order.
		/// </summary>
		public List<CommandLineCommand> Commands
		{
			get; private set;
			
		}

		public CommandMode CommandMode
		{
			get; private set;
		}
		#endregion

		#region *** Parse command line ***
		public void Parse()
		{
			Parse(CommandLine);
		}
		
		/// <summary>
		/// Each argument that starts with - or / names a command, and every other value is appended
		/// to the parameters of the command named last. Example: {"-o", "a.txt", "b.txt",
		/// "--verbose"} marks o with the parameters a.txt and b.txt, and marks verbose with none.
		/// </summary>
		public void Parse(string[] args)
		{
			// Clearing first stops a second Parse from adding to the flags and parameters left by
			// the first.
			ResetCommands();

			CommandLineCommand lastCommand = null;

			foreach (string param in args)
			{
				if (param.StartsWith("-") || param.StartsWith("/"))
				{
					//Commands

					string commandName = null;

					// The -- prefix is tested before - because both start with a dash. Every
					// prefix accepts short and long names alike, whatever CommandMode says.
					if (param.StartsWith("--"))
					{
						commandName = param.Substring(2);
					}
					else if (param.StartsWith("-") || param.StartsWith("/"))
					{
						commandName = param.Substring(1);
					}

					// A bare -, -- or / gives an empty name and is skipped without changing
					// lastCommand, so later values still go to the command named before it.
					if (!string.IsNullOrWhiteSpace(commandName))
					{
						// An unknown name sets lastCommand to null, so the values after it are
						// dropped. Any argument that starts with a dash, such as -5, is read as a
						// name and never as a value.
						lastCommand = GetCommand(commandName);

						if (lastCommand != null)
						{
							lastCommand.IsAvailable = true;
						}
					}
				}
				else
				{
					//Other params

					if (lastCommand != null)
					{
						// A command given twice keeps collecting, so its parameters from both
						// places end up in one list.
						lastCommand.Parameter.Add(param);
					}
				}
			}
		}
		#endregion

		#region *** Execute commands ***
		/// <summary>
		/// Calls Execute on every registered command in order, whether or not the last Parse found
		/// it, and counts the calls that return true.
		/// </summary>
		public int ExecuteCommands()
		{
			int count = 0;

			foreach (CommandLineCommand command in Commands)
			{
				if (command.Execute())
				{
					count++;
				}
			}

			return count;
		}

		public CommandLineCommand GetCommand(string name)
		{
			foreach (CommandLineCommand command in Commands)
			{
				// string.Compare with ignoreCase uses the current culture, and the first match in
				// registration order wins.
				if (string.Compare(command.ShortName, name, true) == 0 || string.Compare(command.LongName, name, true) == 0)
				{
					return command;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns null for unknown names and also for known commands that the last Parse did not
		/// see.
		/// </summary>
		public CommandLineCommand GetActiveCommand(string name)
		{
			CommandLineCommand command = GetCommand(name);

			if (command == null)
			{
				return null;
			}

			if (!command.IsAvailable)
			{
				return null;
			}

			return command;
		}

		public int GetActiveCommandCount()
		{
			int count = 0;

			foreach (CommandLineCommand command in Commands)
			{
				if (command.IsAvailable)
				{
					count++;
				}
			}

			return count;
		}
		#endregion

		#region *** Help ***
		/// <summary>
		/// Writes one entry per command that has ShowHelp set: its names, then its description
		/// starting in a shared column, then an optional example line starting in the same column.
		/// </summary>
		public string GetCompactHelp()
		{
			int longestName = 0;
			int paddingLeft;
			string text;

			foreach (CommandLineCommand command in Commands)
			{
				if (command.ShowHelp)
				{
					// Only commands shown in help count toward the width of the name column.
					if (command.LongName.Length > longestName)
					{
						longestName = command.LongName.Length;
					}
				}
			}

			paddingLeft = 0;
			switch (CommandMode)
			{
				// The 5 covers the "-x|--" prefix in front of the long name, and the 1 covers a
				// single leading dash.
				case CommandMode.ShortAndLongCommandNames:
					paddingLeft = 5;
					break;
				case CommandMode.LongCommandNamesOnly:
				case CommandMode.ShortCommandNamesOnly:
					paddingLeft = 1;
					break;
				// Other values leave the padding at 0, but the loop below throws for them as soon
				// as one command is shown.
				default:
					break;
			}

			text = string.Empty;

			foreach (CommandLineCommand command in Commands)
			{
				if (command.ShowHelp)
				{
					// WordWrap ends every description with a newline, and the example line ends
					// with one too, so this extra newline leaves a blank line between entries.
					if (!string.IsNullOrWhiteSpace(text))
					{
						text = string.Format("{0}{1}", text, Environment.NewLine);
					}

					switch (CommandMode)
					{
						case CommandMode.ShortAndLongCommandNames:
							text = string.Format("{0}-{1}|--{2}", text, command.ShortName, command.LongName);
							break;
						case CommandMode.LongCommandNamesOnly:
							text = string.Format("{0}-{1}", text, command.LongName);
							break;
						case CommandMode.ShortCommandNamesOnly:
							text = string.Format("{0}-{1}", text, command.ShortName);
							break;
						default:
							throw new NotSupportedException(string.Format("Command mode {0} not supported", CommandMode));
					}


					// Example with the long names help and output, where longestName is 6:
					// "-h|--help" (9 characters) gets 6-4+5=7 spaces and "-o|--output" (11
					// characters) gets 5. Both descriptions then start at column 16, which equals
					// longestName + 5 + paddingLeft, the indent used for wrapped lines.
					text = text.PadRight(text.Length + longestName - command.LongName.Length + 5);
					// The width of 80 counts description text only, and the indent comes on top of
					// it.
					text = string.Format("{0}{1}", text, WordWrap(command.Description, 80, longestName + 5 + paddingLeft));

					if (!string.IsNullOrWhiteSpace(command.ParameterExample))
					{
						// Pads the example line so it starts in the same column as the
						// description.
						text = text.PadRight(text.Length + longestName + 5 + paddingLeft);

						switch (CommandMode)
						{
							case CommandMode.ShortAndLongCommandNames:
								text = string.Format("{0}Example: -{1}|--{2} {3}{4}", text, command.ShortName, command.LongName, command.ParameterExample, Environment.NewLine);
								break;
							case CommandMode.LongCommandNamesOnly:
								text = string.Format("{0}Example: -{1} {2}{3}", text, command.LongName, command.ParameterExample, Environment.NewLine);
								break;
							case CommandMode.ShortCommandNamesOnly:
								text = string.Format("{0}Example: -{1} {2}{3}", text, command.ShortName, command.ParameterExample, Environment.NewLine);
								break;
							default:
								throw new NotSupportedException(string.Format("Command mode {0} not supported", CommandMode));
						}
					}
				}
			}

			return text;
		}

		/// <summary>
		/// Puts the names on a line of their own and indents both the description and the example
		/// by five spaces, wrapped lines included.
		/// </summary>
		public string GetLongHelp()
		{
			string text = string.Empty;

			foreach (CommandLineCommand command in Commands)
			{
				if (command.ShowHelp)
				{

					if (!string.IsNullOrWhiteSpace(text))
					{
						text = string.Format("{0}{1}", text, Environment.NewLine);
					}

					switch (CommandMode)
					{
						case CommandMode.ShortAndLongCommandNames:
							text = string.Format("{0}-{1}|--{2}{3}", text, command.ShortName, command.LongName, Environment.NewLine);
							break;
						case CommandMode.LongCommandNamesOnly:
							text = string.Format("{0}-{1}{2}", text, command.LongName, Environment.NewLine);
							break;
						case CommandMode.ShortCommandNamesOnly:
							text = string.Format("{0}-{1}{2}", text, command.ShortName, Environment.NewLine);
							break;
						default:
							throw new NotSupportedException(string.Format("Command mode {0} not supported", CommandMode));
					}

					text = text.PadRight(text.Length + 5);
					text = string.Format("{0}{1}", text, WordWrap(command.Description, 80, 5));

					if (!string.IsNullOrWhiteSpace(command.ParameterExample))
					{
						text = text.PadRight(text.Length + 5);
						switch (CommandMode)
						{
							case CommandMode.ShortAndLongCommandNames:
								text = string.Format("{0}Example: -{1}|--{2} {3}{4}", text, command.ShortName, command.LongName, command.ParameterExample, Environment.NewLine);
								break;
							case CommandMode.LongCommandNamesOnly:
								text = string.Format("{0}Example: -{1} {2}{3}", text, command.LongName, command.ParameterExample, Environment.NewLine);
								break;
							case CommandMode.ShortCommandNamesOnly:
								text = string.Format("{0}Example: -{1} {2}{3}", text, command.ShortName, command.ParameterExample, Environment.NewLine);
								break;
							default:
								throw new NotSupportedException(string.Format("Command mode {0} not supported", CommandMode));
						}
					}
				}
			}

			return text;
		}
		#endregion

		#region *** Get invalid commands ***
		/// <summary>
		/// Lists the commands the last Parse found whose IsCorrect is false; a command absent from
		/// the command line is never reported.
		/// </summary>
		public List<CommandLineCommand> GetCommandErrors()
		{
			List<CommandLineCommand> result = new List<CommandLineCommand>();

			foreach (CommandLineCommand command in Commands)
			{
				if (command.IsAvailable && !command.IsCorrect)
				{
					result.Add(command);
				}
			}

			return result;
		}
		#endregion

		#region *** Helper methods ***
		/// <summary>
		/// Sets every command back to not found and empties its parameters before a new Parse.
		/// </summary>
		private void ResetCommands()
		{
			foreach (CommandLineCommand command in Commands)
			{
				command.IsAvailable = false;
				command.Parameter.Clear();
			}
		}

		/// <summary>
		/// Splits the text at Environment.NewLine and wraps each piece to at most width characters.
		/// Every output line ends with a newline, and every line except the first is indented by
		/// paddingLeft spaces. Example: "aaa bbb ccc" with width 5 and padding 2 gives "aaa", "
		/// bbb" and "  ccc".
		/// </summary>
		private static string WordWrap(string text, int width, int paddingLeft)
		{
			int pos;
			int next;
			StringBuilder stringBuilder = new StringBuilder();
			string addPadding = new string(' ', paddingLeft);
			// A width below 1 returns the text unchanged, with no trailing newline added.
			if (width < 1)
			{
				return text;
			}
			for (pos = 0; pos < text.Length; pos = next)
			{
				int eol = text.IndexOf(Environment.NewLine, pos);
				if (eol == -1)
				{
					// The last piece runs to the end of the text.
					next = (eol = text.Length);
				}
				else
				{
					next = eol + Environment.NewLine.Length;
				}
				// An empty piece, from two newlines in a row or from a text that starts with one,
				// becomes an empty output line without indent.
				if (eol > pos)
				{
					do
					{
						int len = eol - pos;
						if (len > width)
						{
							len = CommandLineManager.BreakLine(text, pos, width);
						}
						// Only the very first line has pos 0, and the caller has already placed
						// that line in its column.
						if (pos > 0)
						{
							stringBuilder.Append(addPadding, 0, paddingLeft);
						}
						stringBuilder.Append(text, pos, len);
						stringBuilder.Append(Environment.NewLine);
						pos += len;
						// Drops whitespace at the break so the next line starts with a word.
						while (pos < eol)
						{
							if (!char.IsWhiteSpace(text[pos]))
							{
								break;
							}
							pos++;
						}
					}
					while (eol > pos);
				}
				else
				{
					stringBuilder.Append(Environment.NewLine);
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Returns how many characters from pos go on the current line. It looks back from pos+max,
		/// the first character past the limit, to the last whitespace, then trims the whitespace in
		/// front of it; a word longer than max is cut hard at max. The caller calls this only when
		/// more than max characters remain, so pos+max stays inside the text. Example: in "aaa bbb
		/// ccc" with max 5, text[5] is 'b', the space at 3 is found, and 3 is returned.
		/// </summary>
		private static int BreakLine(string text, int pos, int max)
		{
			int i = max;
			while (i >= 0 && !char.IsWhiteSpace(text[pos + i]))
			{
				i--;
			}
			if (i < 0)
			{
				return max;
			}
			while (i >= 0 && char.IsWhiteSpace(text[pos + i]))
			{
				i--;
			}
			return i + 1;
		}
		#endregion
	}
}
