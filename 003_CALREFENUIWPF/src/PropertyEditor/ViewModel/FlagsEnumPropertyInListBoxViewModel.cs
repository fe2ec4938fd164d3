/*
 * Edits a flags enum property as a list of toggle items, one per enum member. UpdateItems derives
 * each item's enabled and checked state from the property value and its available values.
 * OnItemIsCheckedChanged turns a user toggle back into a combined value, writes it and resyncs all
 * items. States and values are computed only for enums backed by int or uint; for other types the
 * items stay unchecked and disabled.
 */
using System;
using System.Linq;
using CALREFEN.Common;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

/// <summary>
/// ViewModel for list of content items which are toogle buttons
/// </summary>
public class FlagsEnumPropertyInListBoxViewModel : PropertyListItemViewModel
{
    #region Private Fields

    private FlagsEnumPropertyInListBoxEnumValueItemViewModel[] _items;

    public FlagsEnumPropertyInListBoxEnumValueItemViewModel[] Items
    {
        get => _items;
        set
        {
            if (value == _items)
            {
                return;
            }
            _items = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// True while UpdateItems writes item states, so OnItemIsCheckedChanged ignores those changes.
    /// </summary>
    private bool _updating;
    private string _summary;
    #endregion

    private void UpdateItems()
    {
        _updating = true;

        if (Items == null)
        {
            var type = Model.Type;
            // Items are built once from all members of the enum type and reused on later updates.
            Items = Enum.GetValues(type).Cast<object>().Select(x => new FlagsEnumPropertyInListBoxEnumValueItemViewModel(this, x)).ToArray();
        }

        if (Enum.GetUnderlyingType(Model.Type) == typeof(int))
        {
            int maskOfAllEnumValues = ((int[])Enum.GetValues(Model.Type)).Aggregate(0, (current, item) => current | item);
            // When no available values are given, every bit counts as available.
            int maskOfAvailableValues = ((object[])Model.AvailableValues == null || ((object[])Model.AvailableValues).Length == 0
                ? int.MaxValue
                : ((object[])Model.AvailableValues).Aggregate(0, (current, item) => current | (int)item));

            int valueOfProp = (int)Model.Value;
            
            foreach (var item in Items)
            {
                int val = (int)item.Value;

                // An item is enabled when all its bits are available, or when it equals the union
                // of all members. Example: None=0, A=1, B=2, All=3 with only A available gives
                // None, A and All enabled and B disabled.
                item.IsEnabled = ((maskOfAvailableValues & val) == val) || maskOfAllEnumValues == val;
                // The zero member is checked only when the value is 0. Other members need all
                // their bits set; for example, value 1 checks only A, since 1 & 3 is not 3.
                item.IsChecked = val == 0 && valueOfProp == 0 || val != 0 && (valueOfProp & val) == val;
            }
        }
        else if (Enum.GetUnderlyingType(Model.Type) == typeof(uint))
        {
            uint maskOfAllEnumValues = ((uint[])Enum.GetValues(Model.Type)).Aggregate(0u, (current, item) => current | item);
            uint maskOfAvailableValues = ((object[])Model.AvailableValues == null || ((object[])Model.AvailableValues).Length == 0
                ? uint.MaxValue
                : ((object[])Model.AvailableValues).Aggregate(0u, (current, item) => current | (uint)item));

            uint valueOfProp = (uint)Model.Value;
            
            foreach (var item in Items)
            {
                uint val = (uint)item.Value;

                item.IsEnabled = ((maskOfAvailableValues & val) == val) || maskOfAllEnumValues == val;
                item.IsChecked = val == 0 && valueOfProp == 0 || val != 0 && (valueOfProp & val) == val;
            }
        }

        UpdateSummary();

        _updating = false;
    }

    public string Summary
    {
        get => _summary;
        set
        {
            if (value == _summary)
            {
                return;
            }

            _summary = value;
            OnPropertyChanged();
        }
    }

    private void UpdateSummary()
    {
        // Joins the headers of the checked items with commas.
        Summary = string.Join(", ", Items.Where(x => x.IsChecked).Select(x => x.Header.ToString()));
    }

    /// <summary> initializing class members </summary>
    public FlagsEnumPropertyInListBoxViewModel(IProperty property) : base(property, true)
    {
        UpdateItems();
    }

    protected override void OnUpdate()
    {
        UpdateItems();
    }

    /// <summary>
    /// Called when a item changed its check state. Adapts the property value because of this change.
    /// </summary>
    public void OnItemIsCheckedChanged(FlagsEnumPropertyInListBoxEnumValueItemViewModel changedItem)
    {
        if (_updating)
        {
            return;
        }
            
        if (Enum.GetUnderlyingType(Model.Type) == typeof(int))
        {
            int itemValue = (int)changedItem.Value;

            // Checking the zero member clears everything. Otherwise the value is the union of all
            // checked members.
            int value = ((int)changedItem.Value == 0 && changedItem.IsChecked) ? 0 : Items.Where(x => x.IsChecked).Aggregate(0, (current, item) => current | (int)item.Value);
            if (itemValue != 0 && !changedItem.IsChecked)
            {
                // Removes the unchecked member's bits even if a checked composite still covers
                // them. For example, with value 3 and A, B and All checked, unchecking A gives 3 &
                // ~1 = 2.
                value &= ~itemValue;
            }

            Value = Enum.ToObject(Model.Type, value);
        }
        else if (Enum.GetUnderlyingType(Model.Type) == typeof(uint))
        {
            uint itemValue = (uint)changedItem.Value;

            uint value = ((uint)changedItem.Value == 0 && changedItem.IsChecked) ? 0 : Items.Where(x => x.IsChecked).Aggregate(0u, (current, item) => current | (uint)item.Value);
            if (itemValue != 0 && !changedItem.IsChecked)
            {
                value &= ~itemValue;
            }

            Value = Enum.ToObject(Model.Type, value);
        }

        // Resyncs the items with the new value, so All in the example above becomes unchecked.
        UpdateItems();
    }
}
