/*
 * Property editor for an axis scale made of a mode and a range. Two pairs of fields hold the
 * range: Min and Max are kept in order, while From and To are the user's endpoints and may be in
 * either order. Each setter keeps both pairs in step and writes a new AxisScale built from the
 * selected mode, _min and _max into Value. OnUpdate copies the range back from Value, moving
 * whichever endpoint matched the old bound, and then syncs the mode and IsManualMode.
 */
using System;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class AxisScalePropertyViewModel : MultiModePropertyViewModel<AxisScaleMode>
    {
        /// <summary>
        /// _min and _max are the ordered bounds, and _from and _to are the endpoints the user
        /// entered.
        /// </summary>
        private double _min;
        private double _max;
        private double _from;
        private double _to;
        private bool _isManualMode;

        public AxisScale AxisScale
        {
            get => (AxisScale) Value;
            set => Value = value;
        }

        public double Min
        {
            get { return _min; }
            set
            {
                if (value == _min)
                {
                    return;
                }

                // The endpoint equal to the old minimum follows the new one; otherwise To is
                // moved. Worked example: with From 10, To 2 and Min 2, setting Min to 0 leaves
                // From at 10 and sets To to 0.
                if (_from == _min)
                {
                    _from = value;
                    OnPropertyChanged(nameof(From));
                }
                else
                {
                    _to = value;
                    OnPropertyChanged(nameof(To));
                }
                _min = value;
                OnPropertyChanged();

                AxisScale = new AxisScale(Mode.SelectedValue ?? default, _min, _max);
            }
        }

        public double Max
        {
            get { return _max; }
            set
            {
                if (value == _max)
                {
                    return;
                }

                // Mirrors Min: To follows the new maximum if it held the old one; otherwise From
                // is moved.
                if (_to == _max)
                {
                    _to = value;
                    OnPropertyChanged(nameof(To));
                }
                else
                {
                    _from = value;
                    OnPropertyChanged(nameof(From));
                }
                _max = value;
                OnPropertyChanged();

                AxisScale = new AxisScale(Mode.SelectedValue ?? default, _min, _max);
            }
        }

        public double From
        {
            get { return _from; }
            set
            {
                if (value == _from)
                {
                    return;
                }

                _from = value;
                OnPropertyChanged();

                // Re-derives the ordered bounds from the endpoints. For example, From 8 and To 3
                // give Min 3 and Max 8.
                _min = System.Math.Min(_from, _to);
                _max = System.Math.Max(_from, _to);
                OnPropertyChanged(nameof(Min));
                OnPropertyChanged(nameof(Max));

                AxisScale = new AxisScale(Mode.SelectedValue ?? default, _min, _max);
            }
        }
        public double To
        {
            get { return _to; }
            set
            {
                if (value == _to)
                {
                    return;
                }

                _to = value;
                OnPropertyChanged();

                // Same ordering as in From. For example, From 2 and To 9 give Min 2 and Max 9.
                _min = System.Math.Min(_from, _to);
                _max = System.Math.Max(_from, _to);
                OnPropertyChanged(nameof(Min));
                OnPropertyChanged(nameof(Max));

                AxisScale = new AxisScale(Mode.SelectedValue ?? default, _min, _max);
            }
        }

        public bool IsManualMode
        {
            get { return _isManualMode; }
            set
            {
                if (value == _isManualMode)
                {
                    return;
                }

                _isManualMode = value;
                OnPropertyChanged();

                // Only switching on selects the Manual item. Switching off leaves the mode as it
                // is.
                if (_isManualMode)
                {
                    // Becomes null when Mode has no Manual item.
                    Mode.SelectedItem = Mode.Items.FirstOrDefault(x => x.Value == AxisScaleMode.Manual);
                }
            }
        }

        public AxisScalePropertyViewModel(IProperty model)
            : base(model, true)
        {
            // The initial mode comes from the model's value. Only Manual gets a details view
            // model, which supplies its range short text.
            InitMode(AxisScale.AxisScaleMode);
            SetModeDetails(AxisScaleMode.Manual, new AxisScaleModeScaleManualDetailsViewModel());
        }

        /// <summary>
        /// A mode change keeps the current range and writes a new AxisScale with it.
        /// </summary>
        protected override void OnModeSelectedValueChanged(object sender, EventArgs e)
        {
            AxisScale = new AxisScale(Mode.SelectedValue ?? default, _min, _max);
        }

        protected override void OnUpdate()
        {
            // Writes the backing fields directly, so syncing the range from Value does not build a
            // new AxisScale through the Min and Max setters.
            if (_min != AxisScale.Min)
            {
                if (_from == _min)
                {
                    _from = AxisScale.Min;
                    OnPropertyChanged(nameof(From));
                }
                else
                {
                    _to = AxisScale.Min;
                    OnPropertyChanged(nameof(To));
                }
                _min = AxisScale.Min;
                OnPropertyChanged(nameof(Min));
            }

            // Same endpoint rule as the Max setter, applied to the value read from AxisScale.
            if (_max != AxisScale.Max)
            {
                if (_to == _max)
                {
                    _to = AxisScale.Max;
                    OnPropertyChanged(nameof(To));
                }
                else
                {
                    _from = AxisScale.Max;
                    OnPropertyChanged(nameof(From));
                }
                _max = AxisScale.Max;
                OnPropertyChanged(nameof(Max));
            }
            
            Mode.SelectedValue = AxisScale.AxisScaleMode;
            // Derived from the value's mode after Mode is set. When true, the setter selects the
            // Manual item, which agrees with the value's mode.
            IsManualMode = AxisScale.AxisScaleMode == AxisScaleMode.Manual;
        }

        protected override void OnValueChanged()
        {
            OnPropertyChanged(nameof(AxisScale));
        }
    }
}
