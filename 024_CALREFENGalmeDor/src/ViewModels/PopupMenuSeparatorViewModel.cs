/*
 * Memberless marker placed in a menu's Items between groups.
 */
namespace CALREFEN.GalmeDor.ViewModels
{
  using CALREFEN.UI.Base;

  public class PopupMenuSeparatorViewModel : ViewModelBase
  {
  }
}
