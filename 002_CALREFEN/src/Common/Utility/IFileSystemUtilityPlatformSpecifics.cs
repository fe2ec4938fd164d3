namespace CALREFEN.Common.Utility
{
	/// <summary>
	/// Defines platform specifics regarding operations with the file system.
	/// </summary>
    public interface IFileSystemUtilityPlatformSpecifics
	{
		/// <summary>
		/// Set access rights to a directory.
		/// </summary>
		/// <param name="directory">A directory.</param>
		void SetFullControlRightsToDirectory(string directory);

		/// <summary>
		/// Gets the volume serial of a given volume represented by its root
		/// </summary>
		/// <param name="root">The root of the volume. E.g.: 'C'.</param>
		/// <returns>The volume serial of the given volume.</returns>
		string GetVolumeSerial(char root);
	}
}
