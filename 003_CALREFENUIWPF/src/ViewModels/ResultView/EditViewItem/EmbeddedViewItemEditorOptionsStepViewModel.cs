/*
 * Step item whose header comes from the given key and that holds a property editor with a details
 * popup, for subclasses to fill.
 */
using CALREFEN.Common;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;

namespace CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem
{
  public class EmbeddedViewItemEditorOptionsStepViewModel : Base.StepsItemViewModel
  {
    public EmbeddedViewItemEditorOptionsStepViewModel(string headerKey)
    {
      HeaderKey = headerKey;
      Properties = new PropertyEditorWithDetailsPopupViewModel();
    }

    public PropertyEditorWithDetailsPopupViewModel Properties { get; private set; }
  }
}
