/*
 * Property editor for an auto-update behaviour that combines a mode selection with an interval.
 * The user edits the interval as a seconds string, which is parsed, made positive, converted to
 * milliseconds and clamped to 500 through 36,000,000 ms. Each accepted change to the mode or
 * interval writes a new AutoUpdateBehavior into Value. OnUpdate pulls the interval and mode back
 * from Value into the backing fields and raises notifications only for what differs.
 */
using System;
using System.Globalization;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.LocalizationHelper;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class AutoUpdateBehaviorPropertyViewModel : MultiModePropertyViewModel<AutoUpdateBehaviorMode>
    {
        /// <summary>
        /// Display text in whole seconds, always derived from the millisecond value by integer
        /// division.
        /// </summary>
        private string _intervalSeconds;
        private long _intervalMs;

        public AutoUpdateBehavior AutoUpdateBehavior
        {
            get => (AutoUpdateBehavior) Value;
            set => Value = value;
        }

        public string IntervalSeconds
        {
            get => _intervalSeconds;
            set
            {
                // Unparsable text is ignored, so the stored interval and its display keep their
                // previous values.
                double? validatedValue = value.ToDoubleAdvanced();
                if (!validatedValue.HasValue)
                {
                    return;
                }

                if (validatedValue < 0)
                {
                    validatedValue = -validatedValue;
                }

                // Worked example: "-2.5" becomes 2.5, then 2500 ms, and the text shows "2". Input
                // "0.2" gives 200 ms, which is clamped to 500, so the text shows "0".
                IntervalMs = (long) TimeSpan.FromSeconds(validatedValue.Value).TotalMilliseconds;
                _intervalSeconds = (IntervalMs / 1000).ToString(CultureInfo.CurrentCulture);
                OnPropertyChanged();
            }
        }

        public long IntervalMs
        {
            get { return _intervalMs; }
            set
            {
                if (value == _intervalMs)
                {
                    return;
                }

                // Clamps to between 500 ms and 36,000,000 ms, which is 10 hours.
                var boundedValue = System.Math.Max(500, System.Math.Min(36000000, value));
                // Checked again after clamping, so an out-of-range value that clamps to the
                // current interval raises nothing and writes nothing.
                if (boundedValue == _intervalMs)
                {
                    return;
                }

                _intervalMs = boundedValue;
                OnPropertyChanged();

                // With no mode selected, the mode enum's default value is used.
                AutoUpdateBehavior = new AutoUpdateBehavior(Mode.SelectedValue ?? default, _intervalMs);
            }
        }

        public AutoUpdateBehaviorPropertyViewModel(IProperty model)
            : base(model, true)
        {
            // The selected mode comes from the model's current value. Only the On mode gets a
            // details view model, which supplies its short text.
            InitMode(AutoUpdateBehavior.Mode);
            SetModeDetails(AutoUpdateBehaviorMode.On, new AutoUpdateBehaviorModeOnDetailsViewModel());
        }

        protected override void OnModeSelectedValueChanged(object sender, EventArgs e)
        {
            AutoUpdateBehavior = new AutoUpdateBehavior(Mode.SelectedValue ?? default, _intervalMs);
        }

        protected override void OnUpdate()
        {
            // The backing field is set directly, so values read from Value skip clamping and are
            // not written back as a new AutoUpdateBehavior.
            if (_intervalMs != AutoUpdateBehavior.IntervalMs)
            {
                _intervalMs = AutoUpdateBehavior.IntervalMs;
                OnPropertyChanged(nameof(IntervalMs));
            }

            var isString = (IntervalMs / 1000).ToString(CultureInfo.CurrentCulture);
            if (_intervalSeconds != isString)
            {
                _intervalSeconds = isString;
                OnPropertyChanged(nameof(IntervalSeconds));
            }

            Mode.SelectedValue = (AutoUpdateBehaviorMode?) AutoUpdateBehavior.Mode;
        }

        protected override void OnValueChanged()
        {
            OnPropertyChanged(nameof(AutoUpdateBehavior));
        }
    }
}
