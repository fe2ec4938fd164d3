/*
 * Signature of the callback registered with a command; it receives that command object.
 */
namespace EvraFen.CommandLine
{
	public delegate void CommandHandler(CommandLineCommand command);
}
