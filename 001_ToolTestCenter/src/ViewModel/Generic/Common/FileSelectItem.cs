using CALREFEN.Common;
using CALREFEN.Common.Data;
using System;

namespace Tool.TestCenter.ViewModel.Generic.Common
{
	/// <summary>
	/// Model to hold information about a selectable file.
	/// </summary>
	public class FileSelectItem : ICloneable<FileSelectItem>
	{
		/// <summary>
		/// Full path and file name of the file.
		/// </summary>
		public string FileNameFull { get; set; }

		/// <summary>
		/// Display name of the item.
		/// </summary>
		public string DisplayName { get; set; }

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns>The clone.</returns>
		public FileSelectItem Clone()
		{
			return new FileSelectItem
			{
				FileNameFull = this.FileNameFull,
				DisplayName = this.DisplayName
			};
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
	}

	/// <summary>
	/// Collection type for the file lists passed to FileSelectListViewModel.
	/// </summary>
	public class FileSelectItemCollection : ComponentCollection<FileSelectItem>
	{
	}
}
