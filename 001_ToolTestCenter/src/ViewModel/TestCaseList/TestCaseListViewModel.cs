/*
 * Builds list rows from a TestCaseCollection and keeps a reference to the page that owns the list.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.UI.Base;
using Tool.TestCenter.TestCases;
using Tool.TestCenter.ViewModel.Component;

namespace Tool.TestCenter.ViewModel.TestCaseList
{
  public class TestCaseListViewModel : ListViewModelBase<TestCaseListViewModel, TestCaseListItemViewModel>
  {
    /// <summary>
    /// The content page that created the list, set from the constructor.
    /// </summary>
    public ContentViewModelBase Page { get; set; }

    public TestCaseListViewModel(ContentViewModelBase page, TestCaseCollection model)
    {
      this.Page = page;
      this.Items = new UIObservableCollection<TestCaseListItemViewModel>(Map(model));
    }
    
    private static IEnumerable<TestCaseListItemViewModel> Map(IEnumerable<TestCase> componentCollection)
    {
      // Produces one row per test case in collection order. The projection is lazy until the
      // collection constructor enumerates it.
      return componentCollection.Select(CreateItem);
    }

    private static TestCaseListItemViewModel CreateItem(TestCase testCase)
    {
      return testCase is null
        ? new TestCaseListItemViewModel(testCase)
        : new DeliveryTestCaseListItemViewModel(testCase);
    }
  }
}
