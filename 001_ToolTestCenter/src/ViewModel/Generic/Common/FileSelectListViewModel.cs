/*
 * Builds the file list from a FileSelectItemCollection, one FileSelectListItemViewModel per model
 * item in collection order, and keeps the page that owns the list.
 */
using CALREFEN.UI.Base;
using System.Linq;

namespace Tool.TestCenter.ViewModel.Generic.Common
{
	public class FileSelectListViewModel : ListViewModelBase<FileSelectListViewModel, FileSelectListItemViewModel>
	{
		public ViewModelBase Page { get; set; }

		public FileSelectListViewModel(ViewModelBase page, FileSelectItemCollection model)
		{
			Page = page;

			Items = new UIObservableCollection<FileSelectListItemViewModel>(model.Select(CreateItem));
		}

		private static FileSelectListItemViewModel CreateItem(FileSelectItem fileSelectItem)
		{
			return new FileSelectListItemViewModel(fileSelectItem);
		}
	}
}
