using Microsoft.Win32;

namespace EvraFen.FileAssociation
{
	/// <summary>
	/// The registration of a file extension below HKEY_CLASSES_ROOT: the ProgID it maps to and its content type.
	/// </summary>
	public class FileAssociationInfo
	{
		private readonly RegistryWrapper registry = new RegistryWrapper();
		private readonly string extension;
		private string progId;

		/// <summary>
		/// Reads the ProgID once; it is kept after Delete.
		/// </summary>
		public FileAssociationInfo(string extension)
		{
			this.extension = extension;
			progId = registry.Read(extension, string.Empty) as string;
		}

		public bool Exists
		{
			get
			{
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension))
				{
					return key != null;
				}
			}
		}

		public string ProgID
		{
			get { return progId; }
			set
			{
				registry.Write(extension, string.Empty, value);
				progId = value;
				ShellNotification.NotifyOfChange();
			}
		}

		public string ContentType
		{
			set { registry.Write(extension, "Content Type", value); }
		}

		public void Create(string progId)
		{
			ProgID = progId;
		}

		public void Delete()
		{
			Registry.ClassesRoot.DeleteSubKeyTree(extension, false);
			ShellNotification.NotifyOfChange();
		}
	}
}
