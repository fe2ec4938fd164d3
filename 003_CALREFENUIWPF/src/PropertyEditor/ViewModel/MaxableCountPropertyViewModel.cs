/*
 * Edits a MaxableCount, where a Count of -1 means "use the maximum", through a plain number plus
 * an IsMax flag.
 */
using System;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    using Math = System.Math;

    public class MaxableCountPropertyViewModel : PropertyListItemViewModel
    {
        private bool _isMax;

        #region Properties

        public int EffectiveCount
        {
            // With Count -1 the shown number is MaxCount, so (-1, 8) shows 8.
            get => ((MaxableCount)Value).Count != -1 ? ((MaxableCount)Value).Count : ((MaxableCount)Value).MaxCount;
            set
            {
                var count = Math.Max(0, value);
                // Negative input clamps to 0. With IsMax set, the count is stored as -1 and
                // MaxCount is kept. Setting IsMax alone doesn't rewrite Value.
                Value = new MaxableCount(IsMax ? -1 : count, ((MaxableCount)Value).MaxCount);
            }
        }

        public bool IsMax
        {
            get => _isMax;
            set
            {
                if (value == _isMax)
                    return;

                _isMax = value;
                OnPropertyChanged(nameof(IsMax));
            }
        }

        #endregion

        #region Constructors

        public MaxableCountPropertyViewModel(IProperty model)
            : base(model, true)
        {
            _isMax = (Value as MaxableCount)?.Count == -1;
        }

        #endregion

        protected override void OnValueChanged()
        {
            OnPropertyChanged(nameof(EffectiveCount));
        }
    }
}
