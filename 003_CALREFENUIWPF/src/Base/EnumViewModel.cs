/*
 * Presents an enum type, or a chosen subset of its values, as a list of EnumMemberViewModel items,
 * and keeps a single SelectedValue in step with the item selection in both directions. A [Flags]
 * enum switches the list to multiple selection, where SelectedValue is the bitwise OR of the
 * selected members; otherwise it is the single selected member or null. Writing SelectedValue
 * rewrites the item selection, and a selection change calls UpdateSelectedValue back through
 * OnSelectedItemsChanged. A suppression flag breaks that loop while the items are rewritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.Base
{
    public class EnumViewModel<T> : UI.Base.ListViewModelBase<EnumViewModel<T>, EnumMemberViewModel<T>>
        where T : struct, IConvertible
    {
        #region Fields

        /// <summary>
        /// In single mode, null means no item is selected; in multiple mode, an empty selection is
        /// written back as zero rather than null.
        /// </summary>
        private T? _selectedValue;
        /// <summary>
        /// While this is true, UpdateSelectedValue returns at once, so selection callbacks raised
        /// while items are being rewritten cannot write a partial OR back into SelectedValue.
        /// </summary>
        private bool _suppressUpdateSelectedValue;

        #endregion Fields


        #region Constructors

        public EnumViewModel()
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T must be an enumerated type.");
            this.SelectionMode = typeof(T).GetCustomAttributes(typeof(FlagsAttribute), false).Length > 0 ? CALREFEN.UI.Base.ListSelectionMode.Multiple : CALREFEN.UI.Base.ListSelectionMode.Single;
            this.LocalizeNames = true;
            // Enum.GetValues returns members sorted by value, and each item's Index is its
            // position in that order.
            this.Items = new CALREFEN.UI.Base.UIObservableCollection<EnumMemberViewModel<T>>(typeof(T).GetEnumValues().Cast<T>().Select((v, i) => new EnumMemberViewModel<T>(v, i)));
            if (this.SelectionMode == CALREFEN.UI.Base.ListSelectionMode.Multiple)
                this.Items.Remove(this.Items.FirstOrDefault(x => x.Value.Equals(default(T))));
        }

        public EnumViewModel(object[] member)
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T must be an enumerated type.");
            this.SelectionMode = typeof(T).GetCustomAttributes(typeof(FlagsAttribute), false).Length > 0 ? CALREFEN.UI.Base.ListSelectionMode.Multiple : CALREFEN.UI.Base.ListSelectionMode.Single;
            this.LocalizeNames = true;
            // OfType silently skips entries that are not T, and indices count only the kept
            // values; unlike the parameterless constructor, this one and the next keep any zero
            // member.
            this.Items = new CALREFEN.UI.Base.UIObservableCollection<EnumMemberViewModel<T>>(member.OfType<T>().Select((v, i) => new EnumMemberViewModel<T>(v, i)));
        }

        public EnumViewModel(params T[] member)
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T must be an enumerated type.");
            this.SelectionMode = typeof(T).GetCustomAttributes(typeof(FlagsAttribute), false).Length > 0 ? CALREFEN.UI.Base.ListSelectionMode.Multiple : CALREFEN.UI.Base.ListSelectionMode.Single;
            this.LocalizeNames = true;
            this.Items = new CALREFEN.UI.Base.UIObservableCollection<EnumMemberViewModel<T>>(member.Select((v, i) => new EnumMemberViewModel<T>(v, i)));
        }

        #endregion Constructors


        #region Events

        public event EventHandler SelectedValueChanged;

        #endregion Events


        #region Properties

        public T? SelectedValue
        {
            get
            {
                return this._selectedValue;
            }
            set
            {
                // Nullable Equals treats null as equal to null and compares values otherwise, so
                // re-assigning the current value raises no events and does not resync the items.
                if (value.Equals(this._selectedValue))
                    return;
                this._selectedValue = value;
                this.OnPropertyChanged("SelectedValue");
                // Both notifications fire before the items are synced, so handlers see the new
                // value while the items' IsSelected states are still the old ones.
                this.InvokeSelectedValueChanged();
                if (this.SelectionMode == CALREFEN.UI.Base.ListSelectionMode.Multiple)
                {
                    this._suppressUpdateSelectedValue = true;
                    // A boxed enum can be unboxed only to its exact underlying type, which is why
                    // the loops branch on int and uint and reject every other underlying type.
                    if (typeof(T).GetEnumUnderlyingType() == typeof(int))
                    {
                        foreach (var i in this.Items)
                            i.IsSelected = this._selectedValue.HasValue && (int)(object)i.Value != 0 && (((int)(object)this._selectedValue.Value & (int)(object)i.Value) == (int)(object)i.Value);
                    }
                    else if (typeof(T).GetEnumUnderlyingType() == typeof(uint))
                    {
                        foreach (var i in this.Items)
                            i.IsSelected = this._selectedValue.HasValue && (uint)(object)i.Value != 0 && (((uint)(object)this._selectedValue.Value & (uint)(object)i.Value) == (uint)(object)i.Value);
                    }
                    else
                    {
                        throw new NotSupportedException($"Unsupported underlying enum type {typeof(T).GetEnumUnderlyingType()}");
                    }

                    this._suppressUpdateSelectedValue = false;
                }
                else
                {
                    // Single mode picks the first item with an equal value; a value that is not
                    // among the items leaves SelectedItem null.
                    this.SelectedItem = this._selectedValue.HasValue ? this.Items.FirstOrDefault(i => i.Value.Equals(this._selectedValue.Value)) : null;
                }
            }
        }

        private void UpdateSelectedValue()
        {
            if (this._suppressUpdateSelectedValue)
                return;
            if (this.SelectionMode == CALREFEN.UI.Base.ListSelectionMode.Multiple)
            {
                if (typeof(T).GetEnumUnderlyingType() == typeof(int))
                    this.SelectedValue = this.SelectedItems.Any() ? (T)(object)this.Items.Where(x => x.IsSelected).Aggregate(0, (a, x) => a | (int)(object)x.Value) : default;
                else if (typeof(T).GetEnumUnderlyingType() == typeof(uint))
                    this.SelectedValue = this.SelectedItems.Any() ? (T)(object)this.Items.Where(x => x.IsSelected).Aggregate((uint)0, (a, x) => a | (uint)(object)x.Value) : default;
                else
                    throw new NotSupportedException($"Unsupported underlying enum type {typeof(T).GetEnumUnderlyingType()}");
            }
            else
                this.SelectedValue = this.SelectedItem != null ? this.SelectedItem.Value : default(T?);
        }

        #endregion Properties


        #region Methods

        private void InvokeSelectedValueChanged()
        {
            this.SelectedValueChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnSelectedItemsChanged()
        {
            this.UpdateSelectedValue();
        }

        #endregion Methods


        #region Properties

        /// <summary>
        /// Each member reads this only the first time its texts are accessed, so changing it
        /// afterwards does not affect names already built.
        /// </summary>
        public bool LocalizeNames
        {
            get;
            set;
        }

        /// <summary>
        /// EnumMemberViewModel reads this to decide whether a second click on a chosen item toggles
        /// it off.
        /// </summary>
        public bool AllowNoSelection
        {
            get;
            set;
        }

        #endregion Properties
    }
}
