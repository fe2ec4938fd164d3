/*
 * Checks and writes file-extension associations for a program identifier, and defines small value
 * types used with them. AssociationManager loops over the given extensions, creates a
 * FileAssociationInfo where none exists and points it at the identifier. One overload also ensures
 * a ProgramAssociationInfo and adds an "open" verb carrying the executable path. ProgramIcon
 * parses and formats "path,index" strings, and ProgramVerb pairs a verb name with its command.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace EvraFen.FileAssociation
{
	internal class AssociationManager
	{
		/// <summary>
		/// Returns, in input order, the extensions that have no association or are mapped to a
		/// different identifier. An empty result means every given extension already points at
		/// progId, and passing no extensions also gives an empty array.
		/// </summary>
		public string[] CheckAssociation(string progId, params string[] extensions)
		{
			List<string> result = new List<string>();
			foreach (string extension in extensions)
			{
				FileAssociationInfo fai = new FileAssociationInfo(extension);
				if (fai.Exists == false || fai.ProgID != progId)
				{
					result.Add(extension);
				}
			}
			return result.ToArray();
		}

		public void Associate(string progId, string executablePath, params string[] extensions)
		{
			foreach (string extension in extensions)
			{
				FileAssociationInfo fai = new FileAssociationInfo(extension);
				// Create runs only for missing entries, but ProgID is assigned in both cases, so
				// an extension held by another identifier is taken over.
				if (fai.Exists == false)
				{
					fai.Create(progId);
				}
				fai.ProgID = progId;
			}

			ProgramAssociationInfo pai = new ProgramAssociationInfo(progId);
			if (pai.Exists == false)
			{
				pai.Create();
			}
			pai.AddVerb(new ProgramVerb("open", executablePath));
		}

		/// <summary>
		/// Handles extensions the same way as the overload above, but leaves the program entry and
		/// its verbs untouched.
		/// </summary>
		public void Associate(string progId, params string[] extensions)
		{
			foreach (string extension in extensions)
			{
				FileAssociationInfo fai = new FileAssociationInfo(extension);
				if (fai.Exists == false)
				{
					fai.Create(progId);
				}
				fai.ProgID = progId;
			}
		}
	}

	public class ProgramIcon
	{
		public static readonly ProgramIcon None = new ProgramIcon();

		private string path;
		private int index;

		public int Index
		{
			get { return index; }
			set { index = value; }
		}

		public string Path
		{
			get { return path; }
			set { path = value; }
		}

		public ProgramIcon(string path, int index)
		{
			this.path = path;
			this.index = index;
		}

		public ProgramIcon(string path)
		{
			this.path = path;
			this.index = 0;
		}

		public ProgramIcon()
		{
			this.path = String.Empty;
			this.index = 0;
		}

		public override string ToString()
		{
			return path + "," + index.ToString();
		}

		/// <summary>
		/// Splits at the first comma. A quoted "app.exe,2" (longer than 3 characters) loses its
		/// quotes and gives path app.exe with index 2, while app.exe with no comma gives index 0. A
		/// non-numeric index makes int.Parse throw.
		/// </summary>
		public static ProgramIcon Parse(string regString)
		{
			if (regString == string.Empty)
			{
				return new ProgramIcon("");
			}

			if (regString.StartsWith("\"") && regString.EndsWith("\"") && regString.Length > 3)
			{
				regString = regString.Substring(1, regString.Length - 2);
			}

			int index = 0;

			int pos = regString.IndexOf(",");
			if (pos == -1)
			{
				pos = regString.Length;
			}
			else
			{
				index = int.Parse(regString.Substring(pos + 1));
			}

			return new ProgramIcon(regString.Substring(0, pos), index);
		}

		/// <summary>
		/// Two nulls compare equal and a single null compares unequal; otherwise path and index
		/// must both match. Equals goes through this operator.
		/// </summary>
		public static bool operator ==(ProgramIcon lv, ProgramIcon rv)
		{
			if ((object)lv == null && (object)rv == null)
			{
				return true;
			}

			if ((object)lv == null || (object)rv == null)
			{
				return false;
			}

			if (lv.path != rv.path || lv.index != rv.index)
			{
				return false;
			}

			return true;
		}

		public static bool operator !=(ProgramIcon lv, ProgramIcon rv)
		{
			return !(lv == rv);
		}

		public override bool Equals(object obj)
		{
			return (this == obj as ProgramIcon);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public class ProgramVerb
	{
		private string command;
		private string name;

		public string Command
		{
			get { return command; }
		}

		public string Name
		{
			get { return name; }
		}

		public ProgramVerb(string name, string command)
		{
			this.name = name;
			this.command = command;
		}
	}

	public class RegistryException : ApplicationException
	{
		public RegistryException()
		{
		}

		public RegistryException(string message)
			: base(message)
		{
		}

		public RegistryException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
