using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Numerics;
using CALREFEN.UI.Base;
using System;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// Represents a view model for a data serie of a chart.
    /// </summary>
    public class SCGraphViewModelBase : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Fully opaque, visible and antialiased by default, so a graph created with no theme
        /// applied still renders.
        /// </summary>
        private double _opacity = 1;

        private bool _isVisible = true;
        private bool _antialiasing = true;
        /// <summary>
        /// Left at the enum default until assigned; the chart control interprets the value.
        /// </summary>
        private ResamplingMode _resamplingMode;
        /// <summary>
        /// Null until data is assigned, so bindings to Data must tolerate an empty series.
        /// </summary>
        private IDataSeries _data;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the opacity of the related item.
        /// </summary>
        public double Opacity
        {
            get { return _opacity; }
            set
            {
                // Opacity is stored unchecked; values outside 0 to 1 pass through to the view
                // unchanged.
                if (value == _opacity) return;

                _opacity = value;
                OnPropertyChanged(nameof(Opacity));
            }
        }

        /// <summary>
        /// Gets the resources theme opacity.
        /// </summary>
        public string OpacityThemeEntryKey { get; set; }

        /// <summary>
        /// Gets or sets the is visible of the related item.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible) return;

                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Gets or sets the antialiasing of the related item.
        /// </summary>
        public bool Antialiasing
        {
            get { return _antialiasing; }
            set
            {
                if (value == _antialiasing) return;

                _antialiasing = value;
                OnPropertyChanged(nameof(Antialiasing));
            }
        }

        /// <summary>
        /// Gets or sets the ResamplingMode of the data series. The resampling mode allows the control to optimize rendered geometry when data values are
        /// bigger than the number of pixels available.
        /// </summary>
        public ResamplingMode ResamplingMode
        {
            get { return _resamplingMode; }
            set
            {
                // Enum values compare by value, so re-assigning the same mode does not notify.
                if (value == _resamplingMode) return;

                _resamplingMode = value;
                OnPropertyChanged(nameof(ResamplingMode));
            }
        }

        /// <summary>
        /// Gets or sets the legend ID of the legend item related to the graph.
        /// </summary>
        /// <remarks>
        /// The ID can have any object type. Legend items with the same ID will be unified.
        /// </remarks>
        public Object LegendId { get; set; }

        /// <summary>
        /// Gets or sets the ID of the y axis to be used for the associated data.
        /// If you want this series to be added to a specific Y Axis in the chart then set this property to the same AxisId.
        /// Any series <see cref="YAxisId"/> which does not exist in the SciChartSurface.YAxes collection at the time of initialization will be automatically
        /// created and added to the chart with position Left.
        /// </summary>
        /// <example>
        /// If you have two Y axes, right and left and want one series bound to the right axis, then set this property to the axis AxisId.
        /// If you don't set this property, the series will be bound to the default axis on the left.
        /// </example>
        /// <remarks>
        /// The axis ID can have any object type. The axis with the same ID will be the same series relative to the YAxisId.
        /// </remarks>
        public string YAxisId { get; set; }

        /// <summary>
        /// Gets or sets the datahandling of the related item.
        /// </summary>
        public IDataSeries Data
        {
            get { return _data; }
            set
            {
                // Reference comparison: a new series object always notifies, even when it holds
                // the same points, while changing points inside the current series raises nothing
                // here.
                if (value == _data) return;

                _data = value;
                OnPropertyChanged(nameof(Data));
            }
        }
        #endregion
    }
}
