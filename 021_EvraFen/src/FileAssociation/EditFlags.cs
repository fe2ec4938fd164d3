namespace EvraFen.FileAssociation
{
	// Note:
	// EditFlags are from the Platform SDK (both documented and undocumented)
	// http://download.microsoft.com/download/1/6/1/161ba512-40e2-4cc9-843a-923143f3456c/winui.h
	// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/fileassociations/fileassociationreference/aboutfileassociationreference.asp
	// http://support.microsoft.com/default.aspx?scid=KB;EN-US;Q260437&
	// http://download.microsoft.com/download/platformsdk/Update/5.2.3790.0/NT5/EN-US/shlwapi.h

	using System;

	/// <summary>
	/// Bit flags that can be combined with OR; the values come from the shell file association
	/// flags, so they must not be renumbered.
	/// </summary>
	[Flags]
	public enum EditFlags : uint
	{
		None = 0x00000000,
		Exclude = 0x00000001, // prevent this class from getting considered in lists
		Show = 0x00000002,
		HasExtension = 0x00000004, // a named class
		NoEdit = 0x00000008, // no edits are allowed
		NoRemove = 0x00000010, // cannot be removed
		NoNewVerb = 0x00000020, // not offered the "new" verb
		NoEditVerb = 0x00000040, // not offered the "edit" verb
		NoRemoveVerb = 0x00000080, // not offered the "delete" verb
		NoEditDesc = 0x00000100, // cannot edit the description
		NoEditIcon = 0x00000200, // cannot edit the icon
		NoEditDflt = 0x00000400, // cannot edit the default value
		NoEditVerbCmd = 0x00000800, // cannot edit the verb's command
		NoEditVerbExe = 0x00001000, // cannot edit the verb's .exe
		/// <summary>
		/// 0x00004000 is left out, so the next flag jumps to 0x00008000.
		/// </summary>
		NoDDE = 0x00002000, // no DDE for this class
		NoEditMIME = 0x00008000, // cannot edit the content-type field
		OpenIsSafe = 0x00010000, // can "open" without prompting because considered safe
		AlwaysUnsafe = 0x00020000, // always prompt before open, even if OpenIsSafe
		AlwaysShowExtension = 0x00040000, // always show the extension for this class when displaying in the UI
		/// <summary>
		/// 0x00080000 is left out as well.
		/// </summary>
		NoRecentDocuments = 0x00100000, // do not list this extension in the "File/Open Recent" list
	}
}
