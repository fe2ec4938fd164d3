/*
 * Builds the test data list from a TestDataItemCollection, one TestDataListItemViewModel per item
 * in collection order, and keeps the page that owns the list.
 */
using CALREFEN.UI.Base;
using System.Linq;

namespace Tool.TestCenter.ViewModel.Generic.Common
{
	public class TestDataListViewModel : ListViewModelBase<TestDataListViewModel, TestDataListItemViewModel>
	{
		public ViewModelBase Page { get; set; }

		public TestDataListViewModel(ViewModelBase page, TestDataItemCollection model)
		{
			Page = page;

			Items = new UIObservableCollection<TestDataListItemViewModel>(model.Select(CreateItem));
		}

		private static TestDataListItemViewModel CreateItem(TestDataItem testDataItem)
		{
			return new TestDataListItemViewModel(testDataItem);
		}
	}
}
