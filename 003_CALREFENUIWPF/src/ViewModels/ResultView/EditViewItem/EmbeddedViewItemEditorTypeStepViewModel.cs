/*
 * Type step that lists view types in the given order for picking. Each entry is labelled with the
 * type's enum description, or its enum name when it has none, and keeps the type as its value.
 */
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem
{
  public class EmbeddedViewItemEditorTypeStepViewModel : StepsItemViewModel
  {
    public EmbeddedViewItemEditorTypeStepViewModel(IEnumerable<ResultViewType> viewTypes)
    {
      HeaderKey = "ViewItemEditorStepLabel_Type";
      Types = new SimpleListBoxViewModel
      {
        Items = new UIObservableCollection<SimpleListBoxItemViewModel>()
      };
      foreach (var viewType in viewTypes)
      {
        var description = EnumDescriptionReflector.GetDescription(viewType, true) ?? viewType.ToString();
        Types.Items.Add(new SimpleListBoxItemViewModel
        {
          Header = description.ToLocalizableText(),
          IconKey = description.Replace("Name", "Icon"),
          Value = viewType
        });
      }
    }

    public SimpleListBoxViewModel Types { get; }
  }
}
