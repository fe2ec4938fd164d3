/*
 * Edits a TrendSigmaDisplay value with a mode selector and a sigma factor. Changing either one
 * clones the current display, alters that single member and assigns the clone back to Value.
 * OnUpdate pulls the current display back into the editor through the public setters.
 */
using CALREFEN.Common;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.Base;
using System;
using System.Linq;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class TrendSigmaDisplayPropertyViewModel : PropertyListItemViewModel
    {
        #region Private Fields

        bool _isBandMode;
        double _sigmaFactor;

        #endregion //Private Fields

        #region Properties

        public TrendSigmaDisplay TrendSigmaDisplay
        {
            get => (TrendSigmaDisplay)Value!;
            set => Value = value;
        }

        public EnumViewModel<TrendSigmaDisplayMode> Mode { get; private set; }

        public bool IsBandMode
        {
            get => _isBandMode;
            set
            {
                if (value == _isBandMode)
                    return;

                _isBandMode = value;
                OnPropertyChanged(nameof(IsBandMode));
            }
        }

        public double SigmaFactor
        {
            get => _sigmaFactor;
            set
            {
                if (value == _sigmaFactor)
                    return;

                // Clamps to 0.001..1000: an input of 0 becomes 0.001 and an input of 5000 becomes
                // 1000. The check that follows skips inputs that clamp to the current factor.
                var newSigmaFactor = System.Math.Max(0.001, System.Math.Min(1000.0, value));

                if (newSigmaFactor == _sigmaFactor)
                    return;

                _sigmaFactor = newSigmaFactor;
                OnPropertyChanged(nameof(SigmaFactor));

                // Changes a clone rather than the current display, so the old instance stays
                // unchanged and Value receives a new object.
                var newDisplay = TrendSigmaDisplay.Clone();
                newDisplay.SigmaFactor = _sigmaFactor;
                TrendSigmaDisplay = newDisplay;
            }
        }

        /// <summary>
        /// The short text is the selected mode's name, or null when no mode is selected.
        /// </summary>
        public override object? ValueAsShortText => Mode?.SelectedItem?.Name;

        #endregion //Properties

        #region Constructors

        public TrendSigmaDisplayPropertyViewModel(IProperty model)
            : base(model, true)
        {
            // The selector is limited to the model's available values when the model provides
            // them.
            var availableValues = model.AvailableValues != null ?
                ((object[])model.AvailableValues).Cast<TrendSigmaDisplayMode>().ToArray() :
                null;

            // When the model has no available values, the parameterless EnumViewModel is used
            // instead.
            Mode = availableValues != null ?
                new EnumViewModel<TrendSigmaDisplayMode>(availableValues)
                {
                    SelectedValue = TrendSigmaDisplay.DisplayMode
                } :
                new EnumViewModel<TrendSigmaDisplayMode>()
                {
                    SelectedValue = TrendSigmaDisplay.DisplayMode
                };

            // Subscribed only after the initial SelectedValue is set, so that initial assignment
            // does not clone the display and write it back to Value.
            Mode.SelectedValueChanged += OnModeSelectedValueChanged;
        }

        #endregion //Constructors

        #region Event Handlers

        void OnModeSelectedValueChanged(object? sender, EventArgs e)
        {
            var newDisplay = TrendSigmaDisplay.Clone();
            newDisplay.DisplayMode = Mode.SelectedValue!.GetValueOrDefault();
            TrendSigmaDisplay = newDisplay;
        }

        protected override void OnUpdate()
        {
            // This goes through the clamping setter: a stored factor outside 0.001..1000 is
            // corrected, and the corrected display is assigned back to Value.
            SigmaFactor = TrendSigmaDisplay.SigmaFactor;
            Mode.SelectedValue = TrendSigmaDisplay.DisplayMode;
            IsBandMode = TrendSigmaDisplay.DisplayMode == TrendSigmaDisplayMode.Band;
        }

        protected override void OnValueChanged()
            => OnPropertyChanged(nameof(TrendSigmaDisplay));

        #endregion //Event Handlers
    }
}
