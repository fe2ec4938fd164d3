/*
 * Selects whether the help text lists short names, long names or both.
 */
namespace EvraFen.CommandLine
{
	public enum CommandMode
	{
		ShortAndLongCommandNames,
		LongCommandNamesOnly,
		ShortCommandNamesOnly
	}
}
