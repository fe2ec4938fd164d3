namespace CALREFEN.Common.CommandLine
{
    /// <summary>
    /// Starts the execution of a command if handling a command.
    /// </summary>
    internal delegate void CommandHandler(CommandLineCommand command);
}
