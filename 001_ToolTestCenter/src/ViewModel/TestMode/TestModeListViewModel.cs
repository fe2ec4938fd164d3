/*
 * Fixes the list base's type parameters for test mode rows.
 */
using CALREFEN.UI.Base;

namespace Tool.TestCenter.ViewModel.TestMode
{
  public class TestModeListViewModel : ListViewModelBase<TestModeListViewModel, TestModeListItemViewModel>
  {
  }
}
