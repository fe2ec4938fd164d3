/*
 * Shows a flags enum property as a list of checkable items, one per declared enum value, and keeps
 * the checks and a comma-joined summary in step with the descriptor's value. UpdateItems builds
 * the items once, then, for int or uint underlying types, works out which items are enabled and
 * which are checked. OnItemIsCheckedChanged turns the checked items into a new value, writes it to
 * the descriptor and refreshes. While a refresh is running, the _updating flag stops check changes
 * from being written back. Weak PropertyChanged listeners on the descriptor's Value and
 * AvailableValues also start a refresh.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CALREFEN.GalmeDor.Base;
using CALREFEN.GalmeDor.Models.MeasurementEditor;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;

namespace CALREFEN.GalmeDor.ViewModels;

public class PropertyGridFlagsEnumEditorViewModel : PropertyGridEditorViewModel, System.Windows.IWeakEventListener
{
    private PropertyGridFlagsEnumEditorEnumValueItemViewModel[] _items;

    public PropertyGridFlagsEnumEditorEnumValueItemViewModel[] Items
    {
        get => _items;
        set
        {
            if (value == _items) return;

            _items = value;
            OnPropertyChanged("Items");
        }
    }

    /// <summary>
    /// True only while UpdateItems is setting IsChecked on items, so OnItemIsCheckedChanged returns
    /// early instead of writing half-updated states back to the descriptor.
    /// </summary>
    private bool _updating;

    private void UpdateItems()
    {
        _updating = true;

        // Items are created only on the first call; later calls reuse the same array and only
        // recompute IsEnabled and IsChecked.
        if (Items is null)
        {
            var t = Descriptor.PropertyType;

            Items = (from object x
                in t.GetEnumValues()
                select new PropertyGridFlagsEnumEditorEnumValueItemViewModel(this, x)).ToArray();
        }

        // Only int and uint underlying types get enabled and checked states; for any other type
        // the items keep their current states and only the summary is rebuilt.
        if (Enum.GetUnderlyingType(Descriptor.PropertyType) == typeof(int))
        {
            // ReSharper disable once PossibleInvalidCastException
            var allPossible = ((int[])Enum.GetValues(Descriptor.PropertyType))
                .Aggregate(0, (current, item) => current | item);

            // With no available values the mask is int.MaxValue, so every non-negative item is
            // allowed; with available values {1, 4} the mask is 5.
            var allowed = Descriptor.AvailableValues is null || Descriptor.AvailableValues.Length == 0
                ? int.MaxValue
                : Descriptor.AvailableValues
                    .Aggregate(0, (current, item) =>
                        // ReSharper disable once PossibleInvalidCastException
                        current | (int)item);

            var selections = (int)Descriptor.Value;

            foreach (var item in Items)
            {
                var itemValue = (int)item.Value;
                // With allowed = 5, item 4 is enabled (5 & 4 == 4) and item 2 is disabled (5 & 2
                // == 0). An item equal to the OR of all declared values stays enabled even when
                // not allowed.
                item.IsEnabled = (allowed & itemValue) == itemValue || allPossible == itemValue;
                // The zero item is checked only when the value is exactly zero. With selections =
                // 5, items 1, 4 and a combined item 5 are checked, while 0 and 2 are not.
                item.IsChecked = (itemValue == 0 && selections == 0) || (itemValue != 0 && (selections & itemValue) == itemValue);
            }
        }
        else if (Enum.GetUnderlyingType(Descriptor.PropertyType) == typeof(uint))
        {
            // ReSharper disable once PossibleInvalidCastException
            var allPossible = ((uint[])Enum.GetValues(Descriptor.PropertyType))
                .Aggregate(0u, (current, item) => current | item);

            var allowed = Descriptor.AvailableValues is null || Descriptor.AvailableValues.Length == 0
                ? uint.MaxValue
                : Descriptor.AvailableValues
                    .Aggregate(0u, (current, item) =>
                        // ReSharper disable once PossibleInvalidCastException
                        current | (uint)item);

            var selections = (uint)Descriptor.Value;

            foreach (var item in Items)
            {
                var itemValue = (uint)item.Value;
                item.IsEnabled = (allowed & itemValue) == itemValue || allPossible == itemValue;
                item.IsChecked = (itemValue == 0 && selections == 0) || (itemValue != 0 && (selections & itemValue) == itemValue);
            }
        }

        // Runs after the checks are set so the summary reflects them.
        UpdateSummary();

        _updating = false;
    }

    private string _summary;

    public string Summary
    {
        get => _summary;
        set
        {
            if (value == _summary) return;

            _summary = value;
            OnPropertyChanged("Summary");
        }
    }

    private void UpdateSummary()
    {
        // Headers of the checked items in declaration order joined with ", "; empty when nothing
        // is checked.
        Summary = string.Join(", ", Items.Where(x => x.IsChecked).Select(x => x.Header.ToString()));
    }

    public PropertyGridFlagsEnumEditorViewModel(ObservableComposablePropertyDescriptor descriptor)
        : base(descriptor)
    {
        // Builds the initial items and summary before the listeners are registered.
        UpdateItems();
        // Listens weakly so the descriptor does not keep this editor alive.
        PropertyChangedEventManager.AddListener((INotifyPropertyChanged)descriptor, this, "AvailableValues");
        PropertyChangedEventManager.AddListener((INotifyPropertyChanged)descriptor, this, "Value");
    }

    public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
        var args = (PropertyChangedEventArgs)e;
        // Only changes to this editor's own descriptor, for these two properties, trigger a
        // refresh; the event is reported as handled in every case.
        if (sender == Descriptor)
            if (args.PropertyName == "Value" || args.PropertyName == "AvailableValues")
                UpdateItems();

        return true;
    }

    public void OnItemIsCheckedChanged(PropertyGridFlagsEnumEditorEnumValueItemViewModel changedItem)
    {
        if (_updating) return;

        if (Enum.GetUnderlyingType(Descriptor.PropertyType) == typeof(int))
        {
            var itemValue = (int)changedItem.Value;

            // Checking the zero item clears every flag. Otherwise the value is the OR of all items
            // that are now checked.
            var receveidValue = (int)changedItem.Value == 0 && changedItem.IsChecked
                ? 0
                : Items
                    .Where(x => x.IsChecked)
                    .Aggregate(0, (current, item) => current | (int)item.Value);

            // Clears the unchecked item's bits explicitly, because a still-checked combined item
            // would put them back: with items 1 and 3 checked, unchecking 1 gives OR = 3, then 3 &
            // ~1 = 2.
            if (itemValue != 0 && !changedItem.IsChecked)
                receveidValue &= ~itemValue;

            // Enum.ToObject turns the integer back into the property's enum type before it is
            // assigned.
            Descriptor.Value = Enum.ToObject(Descriptor.PropertyType, receveidValue);
        }
        else if (Enum.GetUnderlyingType(Descriptor.PropertyType) == typeof(uint))
        {
            var itemValue = (uint)changedItem.Value;

            var receveidValue = (uint)changedItem.Value == 0 && changedItem.IsChecked
                ? 0u
                : Items
                    .Where(x => x.IsChecked)
                    .Aggregate(0u, (current, item) => current | (uint)item.Value);

            if (itemValue != 0 && !changedItem.IsChecked)
                receveidValue &= ~itemValue;

            Descriptor.Value = Enum.ToObject(Descriptor.PropertyType, receveidValue);
        }

        // Re-derives every check from the new value, e.g. a combined item loses its check once one
        // of its bits is cleared.
        UpdateItems();
    }
}
