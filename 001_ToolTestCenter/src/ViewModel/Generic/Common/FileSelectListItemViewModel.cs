/*
 * Wraps one FileSelectItem for a list view: the constructor keeps the model and copies its full
 * path and display name into properties that raise change notifications. FileSelectListViewModel
 * creates one of these per model item.
 */
using CALREFEN.UI.Base;

namespace Tool.TestCenter.ViewModel.Generic.Common
{
	public class FileSelectListItemViewModel : ListItemViewModelBase<FileSelectListViewModel, FileSelectListItemViewModel>
	{
		private string _fileNameFull;
		private string _displayName;

		public FileSelectItem Model
		{
			get;
			set;
		}

		public FileSelectListItemViewModel(FileSelectItem model)
		{
			Update(model);
		}

		/// <summary>
		/// Model must not be null, since its properties are read right away.
		/// </summary>
		private void Update(FileSelectItem model)
		{
			Model = model;

			FileNameFull = Model.FileNameFull;

			DisplayName = Model.DisplayName;
		}

		public string FileNameFull
		{
			get
			{
				return _fileNameFull;
			}

			set
			{
				if (_fileNameFull == value)
				{
					return;
				}

				_fileNameFull = value;
				OnPropertyChanged(nameof(FileNameFull));
			}
		}

		public string DisplayName
		{
			get
			{
				return _displayName;
			}

			set
			{
				if (_displayName == value)
				{
					return;
				}

				_displayName = value;
				OnPropertyChanged(nameof(DisplayName));
			}
		}
	}
}
