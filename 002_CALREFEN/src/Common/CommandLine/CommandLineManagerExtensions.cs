/*
 * Builds help text from a CommandLineManager's registered commands and wraps descriptions to 80
 * characters. GetCompactHelp puts each command's name and description on one row, with
 * descriptions aligned in one column after the longest shown long name. GetLongHelp puts the name
 * on its own line and indents the description by five spaces. Both skip commands whose ShowHelp is
 * false, choose the name format from CommandMode, and add an Example line when a parameter example
 * is set. WordWrap splits the text at newlines and then at whitespace found by BreakLine,
 * indenting each wrapped line that does not start the text.
 */
using System;
using System.Text;

namespace CALREFEN.Common.CommandLine
{
    /// <summary>
    /// Convenience methods for <see cref="CommandLineManager"/>
    /// </summary>
    internal static class CommandLineManagerExtensions
    {
        /// <summary>
        /// Gets single-lined help text for the command line usage of this program. Short and long names of all commands
        /// are shown together with the descriptions of the command. Description will be broken up into multiple lines
        /// after 80 characters.
        /// </summary>
        internal static string GetCompactHelp(this CommandLineManager commandLineManager)
        {
            // Width of the longest long name among commands shown in help. It sets the column
            // where every description starts.
            var maxNameWidth = 0;
            foreach (var commandLineCommand in commandLineManager.Commands)
            {
                if (commandLineCommand.ShowHelp && commandLineCommand.LongName.Length > maxNameWidth)
                {
                    maxNameWidth = commandLineCommand.LongName.Length;
                }
            }
            
            // In the two modes that print a long name, this equals the characters printed before
            // it ("-x|--" is five, "-" is one), so wrapped lines fall under the first. Example in
            // short-and-long mode: with a longest long name of 8, "-s|--save" is 9 characters and
            // is padded by 8-4+5=9 spaces to column 18. WordWrap then indents continuation lines
            // by 8+5+5=18.
            var maxParameterExampleWidth = 0;
            switch (commandLineManager.CommandMode)
            {
                case CommandMode.ShortAndLongCommandNames:
                    maxParameterExampleWidth = 5;
                    break;
                case CommandMode.LongCommandNamesOnly:
                case CommandMode.ShortCommandNamesOnly:
                    maxParameterExampleWidth = 1;
                    break;
            }
            
            var line = string.Empty;
            foreach (var commandLineCommand in commandLineManager.Commands)
            {
                if (commandLineCommand.ShowHelp)
                {
                    // WordWrap's output already ends in a newline, so this extra newline leaves a
                    // blank line between entries.
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        line = $"{line}{Environment.NewLine}";
                    }
                    switch (commandLineManager.CommandMode)
                    {
                        case CommandMode.ShortAndLongCommandNames:
                            line = $"{line}-{commandLineCommand.ShortName}|--{commandLineCommand.LongName}";
                            break;
                        case CommandMode.LongCommandNamesOnly:
                            line = $"{line}-{commandLineCommand.LongName}";
                            break;
                        case CommandMode.ShortCommandNamesOnly:
                            line = $"{line}-{commandLineCommand.ShortName}";
                            break;
                        default:
                            throw new NotSupportedException($"Command mode {commandLineManager.CommandMode} not supported");
                    }

                    // The shorter the long name, the more spaces are added (maxNameWidth minus its
                    // length, plus five), so all descriptions start in the same column.
                    line = line.PadRight(line.Length + maxNameWidth - commandLineCommand.LongName.Length + 5);
                    // Only continuation lines get WordWrap's indent; the first line is already
                    // placed by the padding above.
                    line = $"{line}{WordWrap(commandLineCommand.Description, 80, maxNameWidth + 5 + maxParameterExampleWidth)}";
                    if (!string.IsNullOrWhiteSpace(commandLineCommand.ParameterExample))
                    {
                        // The Example line starts after the description's trailing newline and is
                        // indented to the same description column.
                        line = line.PadRight(line.Length + maxNameWidth + 5 + maxParameterExampleWidth);
                        switch (commandLineManager.CommandMode)
                        {
                            case CommandMode.ShortAndLongCommandNames:
                                line = $"{line}Example: -{commandLineCommand.ShortName}|--{commandLineCommand.LongName} {commandLineCommand.ParameterExample}{Environment.NewLine}";
                                break;
                            case CommandMode.LongCommandNamesOnly:
                                line = $"{line}Example: -{commandLineCommand.LongName} {commandLineCommand.ParameterExample}{Environment.NewLine}";
                                break;
                            case CommandMode.ShortCommandNamesOnly:
                                line = $"{line}Example: -{commandLineCommand.ShortName} {commandLineCommand.ParameterExample}{Environment.NewLine}";
                                break;
                            default:
                                throw new NotSupportedException($"Command mode {commandLineManager.CommandMode} not supported");
                        }
                    }
                }
            }

            return line;
        }

        /// <summary>
        /// Gets multi-lined help text for the command line usage of this program.
        /// </summary>
        internal static string GetLongHelp(this CommandLineManager commandLineManager)
        {
            // Each entry becomes a name line followed by description lines indented by five
            // spaces.
            var line = string.Empty;
            foreach (var commandLineCommand in commandLineManager.Commands)
            {
                if (commandLineCommand.ShowHelp)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        line = $"{line}{Environment.NewLine}";
                    }

                    switch (commandLineManager.CommandMode)
                    {
                        case CommandMode.ShortAndLongCommandNames:
                            line =
                                $"{line}-{commandLineCommand.ShortName}|--{commandLineCommand.LongName}{Environment.NewLine}";
                            break;
                        case CommandMode.LongCommandNamesOnly:
                            line = $"{line}-{commandLineCommand.LongName}{Environment.NewLine}";
                            break;
                        case CommandMode.ShortCommandNamesOnly:
                            line = $"{line}-{commandLineCommand.ShortName}{Environment.NewLine}";
                            break;
                        default:
                            throw new NotSupportedException(
                                $"Command mode {commandLineManager.CommandMode} not supported");
                    }
                    
                    // The five-space pad matches the paddingLeft of 5 given to WordWrap, so every
                    // description line starts in column 5.
                    line = line.PadRight(line.Length + 5);
                    line = $"{line}{WordWrap(commandLineCommand.Description, 80, 5)}";
                    if (!string.IsNullOrWhiteSpace(commandLineCommand.ParameterExample))
                    {
                        // The Example line gets the same five-space indent as the description.
                        line = line.PadRight(line.Length + 5);

                        switch (commandLineManager.CommandMode)
                        {
                            case CommandMode.ShortAndLongCommandNames:
                                line =
                                    $"{line}Example: -{commandLineCommand.ShortName}|--{commandLineCommand.LongName} {commandLineCommand.ParameterExample}{Environment.NewLine}";
                                break;
                            case CommandMode.LongCommandNamesOnly:
                                line =
                                    $"{line}Example: -{commandLineCommand.LongName} {commandLineCommand.ParameterExample}{Environment.NewLine}";
                                break;
                            case CommandMode.ShortCommandNamesOnly:
                                line =
                                    $"{line}Example: -{commandLineCommand.ShortName} {commandLineCommand.ParameterExample}{Environment.NewLine}";
                                break;
                            default:
                                throw new NotSupportedException(
                                    $"Command mode {commandLineManager.CommandMode} not supported");
                        }
                    }
                }
            }

            return line;
        }

        /// <summary>
        /// Breaks a line in parts
        /// </summary>
        /// <param name="text">Line to break</param>
        /// <param name="width">Maximum width of the line</param>
        private static string WordWrap(string text, int width, int paddingLeft)
        {
            // Handles the text one newline-separated paragraph at a time. Each paragraph is cut
            // into chunks of at most width characters, and every chunk ends with a newline. A
            // width below 1 returns the text unchanged, with no indent, and empty text returns an
            // empty string.
            var builder = new StringBuilder();
            var paddingLeftString = new string(' ', paddingLeft);
            //Guard clause
            if (width < 1)
                return text;

            int next;
            for (int start = 0; start < text.Length; start = next)
            {
                // index marks where the paragraph's content ends and next where the following
                // paragraph starts (past the newline). For the last paragraph, both are the text
                // length.
                int index = text.IndexOf(Environment.NewLine, start);
                if (index == -1)
                {
                    next = index = text.Length;
                }
                else
                {
                    next = index + Environment.NewLine.Length;
                }

                // An empty paragraph, such as two newlines in a row, writes just a newline so the
                // blank line is kept.
                if (index > start)
                {
                    do
                    {
                        var segmentLength = index - start;
                        // An over-long segment is cut by BreakLine before the last whitespace
                        // within reach. Example: "alpha beta gamma" with width 10 has 16
                        // characters; BreakLine finds the space at offset 10 and returns 10, so
                        // "alpha beta" is written first.
                        if (segmentLength > width)
                        {
                            segmentLength = BreakLine(text, start, width);
                        }

                        // Only a chunk at text position 0 goes unindented, since the caller has
                        // already placed the first line.
                        if (start > 0)
                        {
                            builder.Append(paddingLeftString, 0, paddingLeft);
                        }

                        builder.Append(text, start, segmentLength);
                        builder.Append(Environment.NewLine);
                        start += segmentLength;
                        // Skips the whitespace after a cut so the next line does not start with
                        // blanks, stopping at the paragraph end. In the example, start moves from
                        // 10 to 11 and "gamma" follows on an indented line.
                        for (; start < index && char.IsWhiteSpace(text[start]); ++start)
                        {
                        }
                    } while (index > start);
                }
                else
                {
                    builder.Append(Environment.NewLine);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Scans back from offset max for whitespace and returns the length up to the last
        /// non-whitespace before it, or max when none is found (a hard cut mid-word). Reading
        /// text[pos + max] stays in range because it is called only when the segment is longer than
        /// max.
        /// </summary>
        private static int BreakLine(string text, int pos, int max)
        {
            int position;
            for (position = max; position >= 0 && !char.IsWhiteSpace(text[pos + position]); --position)
            {
            }

            if (position < 0)
                return max;
            // Steps back over a run of whitespace so the line does not end in blanks.
            while (position >= 0 && char.IsWhiteSpace(text[pos + position]))
                --position;
            return position + 1;
        }
    }
}
