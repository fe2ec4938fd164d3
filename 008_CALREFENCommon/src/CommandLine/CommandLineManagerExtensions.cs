/*
 * Builds help text for the commands of a CommandLineManager and skips those with ShowHelp turned
 * off. The compact form puts the names and the description on one line and aligns the descriptions
 * to a column based on the longest long name. The long form puts the names on a line of their own
 * and indents the description below them. Both wrap descriptions at 80 characters through
 * WordWrap, which uses BreakLine to find break points. Both add an example line when
 * ParameterExample is set, and the manager's CommandMode decides which names are printed.
 */
using System;

using CALREFEN.Common;

namespace CALREFEN.Common.CommandLine
{
    public static class CommandLineManagerExtensions
    {
        /// <summary>
        /// Number of spaces between the name column and the description in the compact help, and
        /// the fixed indent used in the long help.
        /// </summary>
        private const int HelpTextPadding = 5;

        public static string GetCompactHelp(this CommandLineManager commandLineManager)
        {
            // The column width comes from long names only, even in ShortCommandNamesOnly mode.
            var longestCommandLongName = 0;
            foreach (var command in commandLineManager.Commands)
            {
                if (command.ShowHelp && command.LongName.Length > longestCommandLongName)
                {
                    longestCommandLongName = command.LongName.Length;
                }
            }

            // Extra indent for wrapped description lines and example lines, on top of the name
            // column. An unknown mode leaves it at 0, and the name switch below then throws for
            // the first shown command.
            var examplePadding = 0;

            switch (commandLineManager.CommandMode)
            {
                case CommandMode.ShortAndLongCommandNames:
                    examplePadding = 5;
                    break;

                case CommandMode.LongCommandNamesOnly:
                case CommandMode.ShortCommandNamesOnly:
                    examplePadding = 1;
                    break;
            }

            var help = string.Empty;

            foreach (var command in commandLineManager.Commands)
            {
                if (command.ShowHelp)
                {
                    // A separating line break is added only once some text exists, so the output
                    // does not begin with an empty line.
                    if (!string.IsNullOrWhiteSpace(help))
                    {
                        help = $"{help}{Environment.NewLine}";
                    }

                    switch (commandLineManager.CommandMode)
                    {
                        case CommandMode.ShortAndLongCommandNames:
                            help = $"{help}-{command.ShortName}|--{command.LongName}";
                            break;

                        case CommandMode.LongCommandNamesOnly:
                            help = $"{help}-{command.LongName}";
                            break;

                        case CommandMode.ShortCommandNamesOnly:
                            help = $"{help}-{command.ShortName}";
                            break;

                        default:
                            throw new NotSupportedException($"Command mode {commandLineManager.CommandMode} not supported");
                    }

                    // PadRight on the whole accumulated text adds exactly the requested number of
                    // spaces. With a longest long name of 10 and a command long name of 4, that is
                    // 10 - 4 + 5 = 11 spaces after the names.
                    help = help.PadRight(help.Length + longestCommandLongName - command.LongName.Length + HelpTextPadding);
                    // WordWrap ends its text with a line break and indents every wrapped line
                    // after the first by longest name + 5 + examplePadding. In the combined mode
                    // with a longest name of 10, that is 10 + 5 + 5 = 20 spaces.
                    help = $"{help}{WordWrap(command.Description, 80, longestCommandLongName + HelpTextPadding + examplePadding)}";

                    if (!string.IsNullOrWhiteSpace(command.ParameterExample))
                    {
                        // The example line is indented by the same width as wrapped description
                        // lines and ends with its own line break.
                        help = help.PadRight(help.Length + longestCommandLongName + HelpTextPadding + examplePadding);
                        switch (commandLineManager.CommandMode)
                        {
                            case CommandMode.ShortAndLongCommandNames:
                                help = $"{help}Example: -{command.ShortName}|--{command.LongName} {command.ParameterExample}{Environment.NewLine}";
                                break;

                            case CommandMode.LongCommandNamesOnly:
                                help = $"{help}Example: -{command.LongName} {command.ParameterExample}{Environment.NewLine}";
                                break;

                            case CommandMode.ShortCommandNamesOnly:
                                help = $"{help}Example: -{command.ShortName} {command.ParameterExample}{Environment.NewLine}";
                                break;

                            default:
                                throw new NotSupportedException($"Command mode {commandLineManager.CommandMode} not supported");
                        }
                    }
                }
            }

            return help;
        }

        /// <summary>
        /// Unlike the compact form, no column width is computed here. Descriptions and examples are
        /// indented by a fixed 5 spaces beneath the name line.
        /// </summary>
        public static string GetLongHelp(this CommandLineManager commandLineManager)
        {
            var help = string.Empty;

            foreach (var command in commandLineManager.Commands)
            {
                if (command.ShowHelp)
                {
                    if (!string.IsNullOrWhiteSpace(help))
                    {
                        help = $"{help}{Environment.NewLine}";
                    }

                    switch (commandLineManager.CommandMode)
                    {
                        case CommandMode.ShortAndLongCommandNames:
                            help = $"{help}-{command.ShortName}|--{command.LongName}{Environment.NewLine}";
                            break;

                        case CommandMode.LongCommandNamesOnly:
                            help = $"{help}-{command.LongName}{Environment.NewLine}";
                            break;

                        case CommandMode.ShortCommandNamesOnly:
                            help = $"{help}-{command.ShortName}{Environment.NewLine}";
                            break;

                        default:
                            throw new NotSupportedException($"Command mode {commandLineManager.CommandMode} not supported");
                    }

                    help = help.PadRight(help.Length + HelpTextPadding);
                    help = $"{help}{WordWrap(command.Description, 80, HelpTextPadding)}";

                    if (!string.IsNullOrWhiteSpace(command.ParameterExample))
                    {
                        help = help.PadRight(help.Length + HelpTextPadding);
                        switch (commandLineManager.CommandMode)
                        {
                            case CommandMode.ShortAndLongCommandNames:
                                help = $"{help}Example: -{command.ShortName}|--{command.LongName} {command.ParameterExample}{Environment.NewLine}";
                                break;

                            case CommandMode.LongCommandNamesOnly:
                                help = $"{help}Example: -{command.LongName} {command.ParameterExample}{Environment.NewLine}";
                                break;

                            case CommandMode.ShortCommandNamesOnly:
                                help = $"{help}Example: -{command.ShortName} {command.ParameterExample}{Environment.NewLine}";
                                break;

                            default:
                                throw new NotSupportedException($"Command mode {commandLineManager.CommandMode} not supported");
                        }
                    }
                }
            }

            return help;
        }

        /// <summary>
        /// Splits the text at Environment.NewLine into paragraphs and cuts each paragraph into
        /// pieces of at most width characters, breaking at whitespace when BreakLine finds some.
        /// Each piece is followed by a line break, and every piece that does not start at index 0
        /// of the text is prefixed with paddingLeft spaces. Whitespace after a break is skipped,
        /// and an empty paragraph gives just a line break. With a width below 1 the text is
        /// returned unchanged, without a trailing line break.
        /// </summary>
        private static string WordWrap(string text, int width, int paddingLeft)
        {
            var sb = new System.Text.StringBuilder();
            var PadStr = new string(' ', paddingLeft);

            if (width < 1)
            {
                return text;
            }

            int next;
            for (int i = 0; i < text.Length; i = next)
            {
                int j = text.IndexOf(Environment.NewLine, i);

                if (j == -1)
                {
                    // When no further line break follows, the paragraph runs to the end of the
                    // text and the outer loop ends after it.
                    next = j = text.Length;
                }
                else
                {
                    next = j + Environment.NewLine.Length;
                }

                if (j > i)
                {
                    do
                    {
                        int len = j - i;
                        if (len > width)
                        {
                            len = BreakLine(text, i, width);
                        }

                        if (i > 0)
                        {
                            sb.Append(PadStr, 0, paddingLeft);
                        }

                        sb.Append(text, i, len);
                        sb.Append(Environment.NewLine);

                        // Trim whitespace following break
                        for (i += len; i < j && Char.IsWhiteSpace(text[i]); i++) ;
                    } while (j > i);
                }
                else
                {
                    sb.Append(Environment.NewLine);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the length of the next line at pos, at most max characters. It is only called
        /// when the rest of the paragraph is longer than max, so index pos + max lies inside the
        /// text. It scans back from index max for whitespace, then back over that whitespace run.
        /// For "ab cd" with max 3: index 3 is 'c', index 2 is a space, index 1 is 'b', so the
        /// result is 2 ("ab"). When there is no whitespace in range, the line is cut at max.
        /// </summary>
        static private int BreakLine(string text, int pos, int max)
        {
            // Find last whitespace in line
            int i = max;
            for (; i >= 0 && !Char.IsWhiteSpace(text[pos + i]); i--) ;

            // If no whitespace found, break at maximum length
            if (i < 0)
            {
                return max;
            }

            // Find start of whitespace
            for (; i >= 0 && Char.IsWhiteSpace(text[pos + i]); i--) ;

            // Return length of text before whitespace
            return i + 1;
        }
    }
}
