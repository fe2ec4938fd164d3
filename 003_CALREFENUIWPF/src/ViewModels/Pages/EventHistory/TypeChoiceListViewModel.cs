/*
 * Offers a choice of log level filter, each entry with a localized text. The list holds a null
 * entry meaning all levels, followed by one entry per LogLevel value. It starts with the
 * all-levels entry selected.
 */
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.EventHistory;

public class TypeChoiceListItemViewModel : ViewModelBase
{
    public Common.Logging.LogLevel? Value { get; private set; }
    public TypeChoiceListViewModel List { get; private set; }

    public TypeChoiceListItemViewModel(Common.Logging.LogLevel? value, TypeChoiceListViewModel list)
    {
        Value = value;
        List = list;
        UpdateText();
    }

    private string _text;
    public string Text
    {
        get => _text;
        set
        {
            if (value == _text)
                return;
            _text = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// A null Value shows the "AllLevels" text; any other value shows its localized enum name.
    /// </summary>
    internal void UpdateText()
    {
        Text = Value.HasValue ? Value.ToString().Localize() : "AllLevels".Localize();
    }
}

public class TypeChoiceListViewModel : ViewModelBase
{
    public TypeChoiceListItemViewModel[] Items { get; private set; }
    public TypeChoiceListViewModel()
    {
        // The boxed enum values are cast to nullable LogLevel so they can follow the leading null.
        // The result has one more item than the enum has values.
        Items = new Common.Logging.LogLevel?[] { null }.Concat(typeof(Common.Logging.LogLevel).GetEnumValues().OfType<Common.Logging.LogLevel?>().ToList()).Select(value => new TypeChoiceListItemViewModel(value, this)).ToArray();
        SelectedItem = Items[0];
    }

    private TypeChoiceListItemViewModel _selectedItem;
    public TypeChoiceListItemViewModel SelectedItem
    {
        get => _selectedItem;
        set
        {
            if (value == _selectedItem)
                return;
            _selectedItem = value;
            OnPropertyChanged();
        }
    }
}
