/*
 * A dialog step headed "Type" that only exposes the view-type list it is given for selection.
 */
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem
{
    public class EditViewDialogTypeStepViewModel : StepsItemViewModel
    {
        public ViewTypeListViewModel ViewTypes { get; private set; }

        public EditViewDialogTypeStepViewModel(ViewTypeListViewModel viewTypes)
        {
            ViewTypes = viewTypes;
            HeaderKey = "Type";
        }
    }

    
}
