/*
 * Step item that lists result groups for picking, one entry per group. Each entry shows the
 * group's display name, localized lazily, a fixed icon key, and keeps the group itself as its
 * value.
 */
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup;

namespace CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem
{
  public class EmbeddedViewItemEditorResultGroupStepViewModel : StepsItemViewModel
  {
    public EmbeddedViewItemEditorResultGroupStepViewModel(List<ResultGroup> groups)
    {
      HeaderKey = "ViewItemEditorStepLabel_ResultGroup";
      Groups = new SimpleListBoxViewModel
      {
        Items = new UIObservableCollection<SimpleListBoxItemViewModel>()
      };
      foreach (var group in groups)
      {
        // Entries follow the order of the given list; an empty list gives an empty list box.
        Groups.Items.Add(new SimpleListBoxItemViewModel
        {
          Header = new LazyLocalizationString(group.DisplayName),
          IconKey = "MeasurementSystemIcon",
          Value = group
        });
      }
    }

    public SimpleListBoxViewModel Groups { get; }
  }
}
