/*
 * Holds the editor's theme items; all of its behaviour is inherited.
 */
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ThemeEditor.ViewModel
{
    public class ThemeListViewModel : ListViewModelBase<ThemeListViewModel, ThemeListItemViewModel>
    {
    }
}
