namespace CALREFEN.Common.CommandLine
{
    /// <summary>
    /// Delegate for the command handler.
    /// </summary>
    public delegate void CommandHandler(CommandLineCommand command);
}
