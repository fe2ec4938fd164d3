/*
 * Common base for chart graph view models: a point list, visibility and auto-range flags, naming,
 * and axis and result identifiers. Point and visibility changes use the base class's rate-limited
 * notification, the other properties notify at once. ComputeMinMax lets a caller fold the finite
 * coordinates of several graphs into one range.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    [DebuggerDisplay("{ToString(),nq}")]
    public abstract class GraphViewModel : ControlledUpdateFrequencyViewModelBase
    {
        // Fields

        private string? _name;
        private string? _description;
        private ObservableCollection<PointViewModel> _points = new ObservableCollection<PointViewModel>();
        private bool _isVisible = true;
        private bool _includeInXAutoRangeComputations = true;
        private bool _includeInYAutoRangeComputations = true;

        // Constructors

        protected GraphViewModel()
        {
            // Every graph starts on the axis with id A0 unless a caller changes AxisId.
            AxisId = "A0";
        }

        // Public interface

        public ObservableCollection<PointViewModel> Points
        {
            get => _points;
            set
            {
                if (value == _points) { return; }

                // Null becomes a fresh empty collection, so readers never see null Points.
                _points = value ?? new ObservableCollection<PointViewModel>();
                OnPropertyChangedFrequencyLimited(nameof(Points));
            }
        }

        /// <summary>
        /// Widens the ranges passed in rather than resetting them, so the caller seeds them (e.g.
        /// xMin = +∞, xMax = −∞) and can chain calls over several graphs; points (1, 2) and (3,
        /// NaN) give x 1..3 and y 2..2, because each coordinate is checked alone and NaN, infinite
        /// or null values are skipped.
        /// </summary>
        public void ComputeMinMax(ref double xMin, ref double xMax, ref double yMin, ref double yMax)
        {
            if (Points == null || Points.Count == 0) { return; }

            foreach (var p in Points)
            {
                if (!double.IsNaN(p.X) && !double.IsInfinity(p.X))
                {
                    xMin = System.Math.Min(p.X, xMin);
                    xMax = System.Math.Max(p.X, xMax);
                }

                if (p.Y != null && !double.IsNaN((double)p.Y) && !double.IsInfinity((double)p.Y))
                {
                    yMin = System.Math.Min((double)p.Y, yMin);
                    yMax = System.Math.Max((double)p.Y, yMax);
                }
            }
        }

        /// <summary>
        /// Same as the other overload but only for points whose X lies within [xRangeMin,
        /// xRangeMax], bounds included.
        /// </summary>
        public void ComputeMinMax(ref double xMin, ref double xMax, ref double yMin, ref double yMax, double xRangeMin, double xRangeMax)
        {
            if (Points == null || Points.Count == 0) { return; }

            foreach (PointViewModel p in Points)
            {
                // A NaN X fails both comparisons and is not skipped here; its X is then left out
                // below while its Y still counts.
                if (p.X < xRangeMin || p.X > xRangeMax) {  continue; }

                if (!double.IsNaN(p.X) && !double.IsInfinity(p.X))
                {
                    xMin = System.Math.Min(p.X, xMin);
                    xMax = System.Math.Max(p.X, xMax);
                }

                if (p.Y != null && !double.IsNaN((double)p.Y) && !double.IsInfinity((double)p.Y))
                {
                    yMin = System.Math.Min((double)p.Y, yMin);
                    yMax = System.Math.Max((double)p.Y, yMax);
                }
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible) { return; }

                _isVisible = value;
                OnPropertyChangedFrequencyLimited(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Only stored and notified here; ComputeMinMax does not read either auto-range flag.
        /// </summary>
        public bool IncludeInXAutoRangeComputations
        {
            get => _includeInXAutoRangeComputations;
            set
            {
                if (value == _includeInXAutoRangeComputations)
                {
                    return;
                }

                _includeInXAutoRangeComputations = value;
                OnPropertyChanged(nameof(IncludeInXAutoRangeComputations));
            }
        }

        public bool IncludeInYAutoRangeComputations
        {
            get => _includeInYAutoRangeComputations;
            set
            {
                if (value == _includeInYAutoRangeComputations)
                {
                    return;
                }

                _includeInYAutoRangeComputations = value;
                OnPropertyChanged(nameof(IncludeInYAutoRangeComputations));
            }
        }

        public string? Name
        {
            get => _name;
            set
            {
                if (value == _name) { return; }

                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string? Description
        {
            get => _description;
            set
            {
                if (value == _description) { return; }

                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public Guid ResultId { get; set; }

        public string AxisId { get; set; }

        // System.Object overrides

        public override string ToString()
        {
            // Used by DebuggerDisplay; e.g. "LineGraphViewModel CurrentCrossSection, Points.Count
            // = 12".
            return string.Format("{0} {1}, Points.Count = {2}", GetType().Name, Name, Points != null ? Points.Count : 0);
        }
    }
}
