using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels;
using System.Linq;

namespace CALREFEN.UI.WPF.Base;

/// <summary>
/// Popup that forwards item and selection access to List; everything reads null and setters are
/// ignored while List is unset.
/// </summary>
public abstract class PopupListPopupViewModelBase<TItemModel> : PopupViewModelBase
    where TItemModel : class
{
    /// <summary>
    /// Gets the PopupListViewModel.
    /// </summary>
    public PopupListViewModel<TItemModel> List { get; protected set; }

    /// <summary>
    /// Gets the items.
    /// </summary>
    public UIObservableCollection<PopupListItemViewModel<TItemModel>> Items
    {
        get => List?.Items;
        set
        {
            if (List is not null)
            {
                List.Items = value;
            }
        }
    }

    /// <summary>
    /// Gets the selected list item.
    /// </summary>
    public PopupListItemViewModel<TItemModel> SelectedItem
    {
        get => List?.SelectedItem;
        set
        {
            if (List is not null)
            {
                List.SelectedItem = value;
            }
        }
    }

    /// <summary>
    /// Gets the selected model from List.
    /// </summary>
    public TItemModel SelectedModel
    {
        // Null when nothing is selected or List is unset.
        get => SelectedItem?.Model;
    }
}
