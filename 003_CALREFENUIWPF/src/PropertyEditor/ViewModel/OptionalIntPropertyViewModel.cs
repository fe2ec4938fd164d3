/*
 * Edits an optional integer, clamping each write into the model's minimum and maximum when those
 * are set.
 */
using System;
using CALREFEN.Common;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    using Math = System.Math;

    public class OptionalIntPropertyViewModel : PropertyListItemViewModel
    {
        #region Properties

        public int? OptionalIntValue
        {
            get => (int?)Value;
            set
            {
                var tmp = value;
                if (Model.MinValue.HasValue)
                    tmp = Math.Max((int)Model.MinValue, tmp ?? (int)Model.MinValue);
                if (Model.MaxValue.HasValue)
                    tmp = Math.Min((int)Model.MaxValue, tmp ?? (int)Model.MaxValue);
                Value = tmp;
            }
        }

        #endregion

        #region Constructors

        public OptionalIntPropertyViewModel(IProperty model)
            : base(model, true)
        {
        }

        #endregion

        protected override void OnValueChanged()
        {
            OnPropertyChanged(nameof(OptionalIntValue));
        }
    }
}
