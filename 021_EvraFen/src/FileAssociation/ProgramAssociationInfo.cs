using Microsoft.Win32;

namespace EvraFen.FileAssociation
{
	/// <summary>
	/// The registration of a ProgID below HKEY_CLASSES_ROOT: its description and its shell verbs.
	/// </summary>
	public class ProgramAssociationInfo
	{
		private readonly RegistryWrapper registry = new RegistryWrapper();
		private readonly string progId;

		public ProgramAssociationInfo(string progId)
		{
			this.progId = progId;
		}

		public bool Exists
		{
			get
			{
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(progId))
				{
					return key != null;
				}
			}
		}

		public string Description
		{
			set { registry.Write(progId, string.Empty, value); }
		}

		public void Create()
		{
			Registry.ClassesRoot.CreateSubKey(progId).Close();
		}

		public void Create(ProgramVerb verb)
		{
			Create();
			AddVerb(verb);
		}

		/// <summary>
		/// Writes the verb's command line to shell\VERB\command.
		/// </summary>
		public void AddVerb(ProgramVerb verb)
		{
			registry.Write(progId + "\\shell\\" + verb.Name + "\\command", string.Empty, verb.Command);
			ShellNotification.NotifyOfChange();
		}

		public void Delete()
		{
			Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
			ShellNotification.NotifyOfChange();
		}
	}
}
