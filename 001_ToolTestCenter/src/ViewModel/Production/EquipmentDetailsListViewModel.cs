/*
 * Fixes the list base's type parameters for equipment rows and adds nothing else.
 */
using CALREFEN.UI.Base;

namespace Tool.TestCenter.ViewModel.Production
{
  public class EquipmentDetailsListViewModel : ListViewModelBase<EquipmentDetailsListViewModel, EquipmentDetailsListItemViewModel>
  {
  }
}
