/*
 * Broad categories of file content used with file associations, starting with None.
 */
namespace EvraFen.FileAssociation
{
	public enum PerceivedTypes
	{
		None,
		Image,
		Text,
		Audio,
		Video,
		Compressed,
		System
	}
}
