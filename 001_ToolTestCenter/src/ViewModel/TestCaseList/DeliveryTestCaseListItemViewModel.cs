/*
 * Adds nothing to its base. TestCaseListViewModel creates it in CreateItem.
 */
using Tool.TestCenter.TestCases;

namespace Tool.TestCenter.ViewModel.TestCaseList
{
  public class DeliveryTestCaseListItemViewModel : TestCaseListItemViewModel
  {
    public DeliveryTestCaseListItemViewModel(TestCase model)
      : base(model)
    {    
    }
  }
}
