/*
 * A master-detail list item for one theme category, carrying its grouping key and the theme
 * entries its property editor shows.
 */
using System.Collections.Generic;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;

namespace CALREFEN.UI.WPF.Theming;

public class ThemeCategoryListItemViewModel : SimpleMasterDetailListItemViewModel<PropertyEditorViewModel>
{
    #region Properties

    public string Key { get; set; }

    public List<ThemeEntry> Entries { get; set; }

    #endregion
}
