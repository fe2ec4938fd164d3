/*
 * Holds the shared presentation state of a result chart: colors, font sizes, localizable title and
 * label texts, axis ranges and orientation, sampling modes, the graph collection, a legend and a
 * context popup. Each property setter stores a value only when it differs from the current one and
 * then raises a change notification, so listeners hear only about real changes. Replacing the
 * graph collection or moving any explicit axis bound also calls the overridable OnGraphsChanged
 * hook, which lets derived charts react. ToCommaSeparatedValues turns the graphs' points into a
 * tab-delimited text table, and Localize passes culture changes to the derived class through
 * OnCultureChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Media;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    using Math = System.Math;

    /// <summary>
    /// Derived classes must implement OnCultureChanged. The base constructor builds Legend from
    /// this instance before any derived constructor body runs, so Legend is set once construction
    /// completes.
    /// </summary>
    public abstract class ChartViewModelBase : ControlledUpdateFrequencyViewModelBase, IChartViewModel, ILocalizableViewModel
    {
        /// <summary>
        /// The background, border and title background colors start transparent, while axes and
        /// labels start black and grid lines gray, until a caller assigns other colors.
        /// </summary>
        private Color _backgroundColor = Colors.Transparent;
        private Color _borderColor = Colors.Transparent;
        private Color _titleBackgroundColor = Colors.Transparent;
        private Color _axisColor = Colors.Black;
        private Color _labelColor = Colors.Black;
        private Color _gridLinesColor = Colors.Gray;
        /// <summary>
        /// Font sizes are plain doubles with no range check, so any value, including zero or a
        /// negative number, is stored and published.
        /// </summary>
        private double _titleFontSize = 14d;
        private double _informationLabelFontSize = 14d;
        private double _labelFontSize = 12d;
        /// <summary>
        /// The localizable texts start null until a caller or a derived class assigns them.
        /// </summary>
        private LazyLocalizationString _title;
        private LazyLocalizationString _deltaTitle;
        private Color _titleColor = ChartDefaults.TitleColor;
        private LazyLocalizationString _informationLabel;
        private Color _informationLabelColor = ChartDefaults.TitleColor;
        private Color _informationLabelBackgroundColor = Colors.Transparent;
        private LazyLocalizationString _messageLabel;
        private bool _showLegend;
        /// <summary>
        /// Starts as an empty collection rather than null, so enumerating it before the first
        /// assignment yields no graphs.
        /// </summary>
        private ObservableCollection<GraphViewModel> _graphs = new ObservableCollection<GraphViewModel>();
        private LazyLocalizationString _xLabel;
        private string _xLabelFormat;
        private bool _xInverse;
        /// <summary>
        /// Both axes start in automatic range mode, and the explicit bounds are left at zero.
        /// </summary>
        private bool _xAutoRange = true;
        private double _xMin;
        private double _xMax;
        private bool _isXDateTime;
        private LazyLocalizationString _yLabel;
        private bool _yInverse;
        private bool _yAutoRange = true;
        private double _yMin;
        private double _yMax;
        private ChartAxisSamplingMode _xAxisSamplingMode;
        private ChartAxisSamplingMode _yAxisSamplingMode;
        private PopupViewModelBase _contextPopup;

        /// <summary>
        /// Called by Localize. Derived classes rebuild their culture-dependent texts here.
        /// </summary>
        protected abstract void OnCultureChanged();

        /// <summary>
        /// Like the other properties here, the setter compares the new value with the stored one
        /// and raises OnPropertyChanged only on a real change, so assigning the same color again
        /// raises nothing.
        /// </summary>
        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                if (value != _backgroundColor)
                {
                    _backgroundColor = value;
                    OnPropertyChanged("BackgroundColor");
                }
            }
        }

        public Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                if (value != _borderColor)
                {
                    _borderColor = value;
                    OnPropertyChanged("BorderColor");
                }
            }
        }

        public Color TitleBackgroundColor
        {
            get { return _titleBackgroundColor; }
            set
            {
                if (value != _titleBackgroundColor)
                {
                    _titleBackgroundColor = value;
                    OnPropertyChanged("TitleBackgroundColor");
                }
            }
        }

        public Color AxisColor
        {
            get { return _axisColor; }
            set
            {
                if (value != _axisColor)
                {
                    _axisColor = value;
                    OnPropertyChanged("AxisColor");
                }
            }
        }

        /// <summary>Gets or setsLabelColor: the color of axis labels </summary>
        public Color LabelColor
        {
            get { return _labelColor; }
            set
            {
                if (value != _labelColor)
                {
                    _labelColor = value;
                    OnPropertyChanged("LabelColor");
                }
            }
        }

        public Color GridLinesColor
        {
            get { return _gridLinesColor; }
            set
            {
                if (value != _gridLinesColor)
                {
                    _gridLinesColor = value;
                    OnPropertyChanged("GridLinesColor");
                }
            }
        }

        public double TitleFontSize
        {
            get { return _titleFontSize; }
            set
            {
                // For doubles the inequality test treats NaN as a change every time, because NaN
                // never equals itself.
                if (value != _titleFontSize)
                {
                    _titleFontSize = value;
                    OnPropertyChanged("TitleFontSize");
                }
            }
        }

        public double InformationLabelFontSize
        {
            get { return _informationLabelFontSize; }
            set
            {
                if (value != _informationLabelFontSize)
                {
                    _informationLabelFontSize = value;
                    OnPropertyChanged("InformationLabelFontSize");
                }
            }
        }

        public double LabelFontSize
        {
            get { return _labelFontSize; }
            set
            {
                if (value != _labelFontSize)
                {
                    _labelFontSize = value;
                    OnPropertyChanged("LabelFontSize");
                }
            }
        }

        /// <summary>
        /// Only replacing the collection triggers OnGraphsChanged and the notification. Adding or
        /// removing items in the existing collection goes through neither.
        /// </summary>
        public ObservableCollection<GraphViewModel> Graphs
        {
            get { return _graphs; }
            set
            {
                if (value != _graphs)
                {
                    _graphs = value;
                    // The hook runs before the notification, so a derived class can adjust its
                    // state before listeners read Graphs.
                    OnGraphsChanged();
                    // Unlike the other properties, this one is announced through the
                    // frequency-limited notification path, with UInt32.MaxValue as its second
                    // argument.
                    OnPropertyChangedFrequencyLimited("Graphs", UInt32.MaxValue);
                }
            }
        }

        /// <summary>
        /// Does nothing by default. It is called after a new Graphs collection is stored and after
        /// any change to XMin, XMax, YMin or YMax.
        /// </summary>
        protected internal virtual void OnGraphsChanged()
        {
        }

        /// <summary>
        /// Assigned once in the constructor and never replaced, since the setter is private.
        /// </summary>
        public ChartLegendViewModel Legend { get; private set; }

        public LazyLocalizationString Title
        {
            get { return _title; }
            set
            {
                if (value != _title)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public LazyLocalizationString DeltaTitle
        {
            get { return _deltaTitle; }
            set
            {
                if (value != _deltaTitle)
                {
                    _deltaTitle = value;
                    OnPropertyChanged("DeltaTitle");
                }
            }
        }

        public Color TitleColor
        {
            get { return _titleColor; }
            set
            {
                if (value != _titleColor)
                {
                    _titleColor = value;
                    OnPropertyChanged("TitleColor");
                }
            }
        }

        public LazyLocalizationString InformationLabel
        {
            get { return _informationLabel; }
            set
            {
                if (value != _informationLabel)
                {
                    _informationLabel = value;
                    OnPropertyChanged("InformationLabel");
                }
            }
        }

        public Color InformationLabelColor
        {
            get { return _informationLabelColor; }
            set
            {
                if (value != _informationLabelColor)
                {
                    _informationLabelColor = value;
                    OnPropertyChanged("InformationLabelColor");
                }
            }
        }

        public Color InformationLabelBackgroundColor
        {
            get { return _informationLabelBackgroundColor; }
            set
            {
                if (value != _informationLabelBackgroundColor)
                {
                    _informationLabelBackgroundColor = value;
                    OnPropertyChanged("InformationLabelBackgroundColor");
                }
            }
        }

        public LazyLocalizationString MessageLabel
        {
            get { return _messageLabel; }
            set
            {
                if (value != _messageLabel)
                {
                    _messageLabel = value;
                    OnPropertyChanged("MessageLabel");
                }
            }
        }

        public bool ShowLegend
        {
            get { return _showLegend; }
            set
            {
                if (value != _showLegend)
                {
                    _showLegend = value;
                    OnPropertyChanged("ShowLegend");
                }
            }
        }

        public LazyLocalizationString XLabel
        {
            get { return _xLabel; }
            set
            {
                if (value != _xLabel)
                {
                    _xLabel = value;
                    OnPropertyChanged("XLabel");
                }
            }
        }

        public string XLabelFormat
        {
            get { return _xLabelFormat; }
            set
            {
                if (value != _xLabelFormat)
                {
                    _xLabelFormat = value;
                    OnPropertyChanged("XLabelFormat");
                }
            }
        }

        public bool XInverse
        {
            get { return _xInverse; }
            set
            {
                if (value != _xInverse)
                {
                    _xInverse = value;
                    OnPropertyChanged("XInverse");
                }
            }
        }

        public bool XAutoRange
        {
            get { return _xAutoRange; }
            set
            {
                if (value != _xAutoRange)
                {
                    _xAutoRange = value;
                    OnPropertyChanged("XAutoRange");
                }
            }
        }

        /// <summary>
        /// Each explicit bound raises its own notification and then calls OnGraphsChanged, so a
        /// derived class hears of every bound change whatever XAutoRange or YAutoRange holds.
        /// </summary>
        public double XMin
        {
            get { return _xMin; }
            set
            {
                if (value != _xMin)
                {
                    _xMin = value;
                    OnPropertyChanged("XMin");
                    OnGraphsChanged();
                }
            }
        }

        public double XMax
        {
            get { return _xMax; }
            set
            {
                if (value != _xMax)
                {
                    _xMax = value;
                    OnPropertyChanged("XMax");
                    OnGraphsChanged();
                }
            }
        }

        public bool IsXDateTime
        {
            get { return _isXDateTime; }
            set
            {
                if (value != _isXDateTime)
                {
                    _isXDateTime = value;
                    OnPropertyChanged("IsXDateTime");
                }
            }
        }

        public LazyLocalizationString YLabel
        {
            get { return _yLabel; }
            set
            {
                if (value != _yLabel)
                {
                    _yLabel = value;
                    OnPropertyChanged("YLabel");
                }
            }
        }

        public bool YInverse
        {
            get { return _yInverse; }
            set
            {
                if (value != _yInverse)
                {
                    _yInverse = value;
                    OnPropertyChanged("YInverse");
                }
            }
        }

        public bool YAutoRange
        {
            get { return _yAutoRange; }
            set
            {
                if (value != _yAutoRange)
                {
                    _yAutoRange = value;
                    OnPropertyChanged("YAutoRange");
                }
            }
        }

        public double YMin
        {
            get { return _yMin; }
            set
            {
                if (value != _yMin)
                {
                    _yMin = value;
                    OnPropertyChanged("YMin");
                    OnGraphsChanged();
                }
            }
        }

        public double YMax
        {
            get { return _yMax; }
            set
            {
                if (value != _yMax)
                {
                    _yMax = value;
                    OnPropertyChanged("YMax");
                    OnGraphsChanged();
                }
            }
        }

        public ChartAxisSamplingMode XAxisSamplingMode
        {
            get { return _xAxisSamplingMode; }
            set
            {
                if (value != _xAxisSamplingMode)
                {
                    _xAxisSamplingMode = value;
                    OnPropertyChanged("XAxisSamplingMode");
                }
            }
        }

        public ChartAxisSamplingMode YAxisSamplingMode
        {
            get { return _yAxisSamplingMode; }
            set
            {
                if (value != _yAxisSamplingMode)
                {
                    _yAxisSamplingMode = value;
                    OnPropertyChanged("YAxisSamplingMode");
                }
            }
        }

        public PopupViewModelBase ContextPopup
        {
            get { return _contextPopup; }
            set
            {
                if (value != _contextPopup)
                {
                    _contextPopup = value;
                    OnPropertyChanged("ContextPopup");
                }
            }
        }

        /// <summary>
        /// Protected so that only derived charts can be created. It passes this to the legend,
        /// which ties the legend to this chart instance.
        /// </summary>
        protected ChartViewModelBase()
        {
            Legend = new ChartLegendViewModel(this);
        }

        /// <summary>
        /// Builds a text table with one X column and one Y column per graph, cells separated by
        /// tabs and rows by line breaks. For example, graph A with 3 points and graph B with 1
        /// point give the header "A.X" "A.Y" "B.X" "B.Y", then one row with four filled cells, then
        /// two rows whose B cells are empty because B has no more points.
        /// </summary>
        public string ToCommaSeparatedValues()
        {
            // Graphs whose Points is null are left out entirely, including their header columns.
            var graphs = _graphs.Where(graph => graph.Points != null).ToArray();
            // With no usable graph the result is empty. This also means the tab trimming below
            // always has a tab to remove.
            if (graphs.Length == 0) return string.Empty;

            var stringBuilder = new StringBuilder();

            foreach (var graph in graphs)
            {
                // Each graph name is written in double quotes with .X or .Y appended. Quotes
                // inside a name are not escaped.
                stringBuilder.AppendFormat("\"{0}.X\"\t\"{0}.Y\"\t", graph.Name);
            }
            // Every cell ends with a tab, so one tab is removed at the end of each line to avoid a
            // trailing empty column.
            stringBuilder.Length -= "\t".Length;
            stringBuilder.AppendLine();

            // The row count is the length of the longest point list; for example, lists of 3 and 1
            // points give 3 rows.
            var maxPointCount = graphs.Aggregate(0, (max, graph) => Math.Max(max, graph.Points.Count));
            for (var index = 0; index < maxPointCount; index++)
            {
                foreach (var graph in graphs)
                {
                    if (index < graph.Points.Count)
                    {
                        // Numbers use the G format with the current culture, so the decimal
                        // separator follows the user's regional settings.
                        stringBuilder.AppendFormat("{0:G}\t", graph.Points[index].X);
                        // A null Y still writes its tab, which leaves an empty cell so later
                        // columns keep their positions.
                        stringBuilder.Append(graph.Points[index].Y.HasValue ? $"{graph.Points[index].Y:G}\t" : "\t");
                    }
                    else
                    {
                        // A graph with no more points adds two empty cells, which keeps its
                        // columns aligned with the header.
                        stringBuilder.Append("\t\t");
                    }
                }
                stringBuilder.Length -= "\t".Length;
                stringBuilder.AppendLine();
            }

            return stringBuilder.ToString();
        }

        /// <summary>Re-localizes user interface texts</summary>
        public void Localize()
        {
            // All localization work is left to the derived class.
            OnCultureChanged();
        }
    }
}
