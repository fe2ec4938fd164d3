/*
 * Holds two time-value trends for one chart, with a separate Y range for each and a shared time
 * axis. The list-based Update turns each trend's non-NaN points into a frozen filled geometry. The
 * geometry is shifted so the common earliest time sits at X 0 and that trend's minimum at Y 0, and
 * the axis bounds are set afterwards. The other Update copies geometry and bounds that two
 * single-trend charts have already computed. Each setter notifies only on a change, and the path
 * setters also refresh the matching visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using CALREFEN.Babel;
using CALREFEN.Common.Utility;
using CALREFEN.Referencing;
using CALREFEN.UI.WPF.ViewModels.Result;


namespace CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings
{
    public class SCDualDateTimeValueChartViewModel : SCChartViewModelBase
    {
        private bool _isVisible = true;
        private LazyLocalizationString _yAxisLabel;
        private LazyLocalizationString _yAxis2Label;
        /// <summary>
        /// Both time bounds start at the current local time until an Update sets them.
        /// </summary>
        private DateTime _xMin = CalrefenDateTime.Now;
        private DateTime _xMax = CalrefenDateTime.Now;
        private double _yMin1;
        private double _yMax1;
        private double _yMin2;
        private double _yMax2;
        private PathGeometry _path1;
        private PathGeometry _path2;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible)
                    return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        public LazyLocalizationString YAxisLabel
        {
            get => _yAxisLabel;
            set
            {
                if (value == _yAxisLabel)
                    return;
                _yAxisLabel = value;
                OnPropertyChanged();
            }
        }

        public LazyLocalizationString YAxis2Label
        {
            get => _yAxis2Label;
            set
            {
                if (value == _yAxis2Label)
                    return;
                _yAxis2Label = value;
                OnPropertyChanged();
            }
        }

        public DateTime XMin
        {
            get => _xMin;
            set
            {
                if (value == _xMin)
                    return;
                _xMin = value;
                OnPropertyChanged();
            }
        }

        public DateTime XMax
        {
            get => _xMax;
            set
            {
                if (value == _xMax)
                    return;
                _xMax = value;
                OnPropertyChanged();
            }
        }

        public double YMin1
        {
            get => _yMin1;
            set
            {
                if (value == _yMin1)
                    return;
                _yMin1 = value;
                OnPropertyChanged();
            }
        }

        public double YMax1
        {
            get => _yMax1;
            set
            {
                if (value == _yMax1)
                    return;
                _yMax1 = value;
                OnPropertyChanged();
            }
        }

        public double YMin2
        {
            get => _yMin2;
            set {
                if (value == _yMin2)
                    return;
                _yMin2 = value;
                OnPropertyChanged();
            }
        }

        public double YMax2
        {
            get => _yMax2;
            set
            {
                if (value == _yMax2)
                    return;
                _yMax2 = value;
                OnPropertyChanged();
            }
        }

        public PathGeometry Path1
        {
            get => _path1;
            set
            {
                if (ReferenceEquals(value, _path1))
                    return;
                _path1 = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Path1Visibility));
            }
        }

        public PathGeometry Path2
        {
            get => _path2;
            set
            {
                if (ReferenceEquals(value, _path2))
                    return;
                _path2 = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Path2Visibility));
            }
        }

        /// <summary>
        /// A null path collapses its chart layer. The Path1 and Path2 setters raise these
        /// properties so the view follows.
        /// </summary>
        public Visibility Path1Visibility => Path1 != null ? Visibility.Visible : Visibility.Collapsed;
        public Visibility Path2Visibility => Path2 != null ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// A trend that is null or has only NaN values keeps its earlier path, label and Y range.
        /// xMin and xMax collect times over both trends, so the final X range covers everything
        /// drawn.
        /// </summary>
        public void Update(List<EnergyTrendPoint> trendPoints, LazyLocalizationString yAxisLabel, List<EnergyTrendPoint> trend2Points, LazyLocalizationString yAxis2Label)
        {
            DateTime xMin = DateTime.MaxValue;
            DateTime xMax = DateTime.MinValue;
            if (trendPoints != null)
            {
                // Points with NaN values are left out of both the range and the path, and this Any
                // check skips a trend that has only NaN values.
                if (trendPoints.Any(p => !double.IsNaN(p.Y)))
                {
                    double min = double.PositiveInfinity;
                    double max = double.NegativeInfinity;
                    foreach (EnergyTrendPoint point in trendPoints.Where(p => !double.IsNaN(p.Y)))
                    {
                        max = System.Math.Max(point.Y, max);
                        min = System.Math.Min(point.Y, min);
                    }

                    // The baseline sits 10% of the value range below the minimum: min 10 and max
                    // 30 give 8. With one distinct value the range is 0, and the baseline equals
                    // the minimum.
                    double pathY = min - (max - min) * 0.1;

                    List<Point> points = new List<Point>();
                    foreach (EnergyTrendPoint point in trendPoints.Where(p => !double.IsNaN(p.Y)))
                    {
                        // X is converted to OLE Automation days, so one unit on the X axis is one
                        // day.
                        points.Add(new Point(point.X.ToOADate(), point.Y));

                        if (xMin > point.X)
                            xMin = point.X;
                        if (xMax < point.X)
                            xMax = point.X;
                    }

                    // The path is shifted so the earliest time and the minimum value land at the
                    // origin. The time origin is the earliest time of both trends.
                    DateTime origin = xMin;
                    // Trend 2's time bounds have not been gathered at this point, so its earliest
                    // time is found here to place trend 1 on the same origin.
                    if (trend2Points != null)
                    {
                        foreach (EnergyTrendPoint point in trend2Points.Where(p => !double.IsNaN(p.Y)))
                        {
                            if (origin > point.X)
                                origin = point.X;
                        }
                    }
                    // Example: with min 10, max 30 and an earliest time of day 45000.5, the offset
                    // is (-45000.5, -10). The first sample at that time lands on X 0, and the
                    // baseline lands on Y -2.
                    Vector offset = new Vector(-origin.ToOADate(), -min);
                    PathGeometry geometry = new PathGeometry();
                    // The check above found a non-NaN value, so points holds at least one point
                    // here and a figure is added.
                    if (points.Any())
                    {
                        // Appending the baseline end makes the list hold n + 1 points, so the
                        // middle segment skips one and takes Count - 2; with 3 samples it draws
                        // samples 2 and 3. The unstroked steps to and from the baseline close a
                        // filled area under the line, and only the data line is stroked.
                        Point firstPoint = new Point(points.First().X, pathY);
                        points.Add(new Point(points.Last().X, pathY));
                        geometry.Figures.Add(new PathFigure(firstPoint + offset, new PathSegment[]
                        {
                            new LineSegment(points.First() + offset, false),
                            new PolyLineSegment(points.Skip(1).Take(points.Count - 2).Select(x => x + offset), true),
                            new PolyLineSegment(new Point[] { points.Last() + offset, firstPoint + offset }, false)
                        }, true));
                    }
                    // Freezing makes the geometry unmodifiable, which lets WPF share it without
                    // change tracking and use it from another thread.
                    geometry.Freeze();

                    Path1 = geometry;
                    YAxisLabel = yAxisLabel;
                    // The Y bounds are rounded to whole numbers with Math.Round's default to-even
                    // rule, so 2.5 becomes 2. The geometry keeps the unrounded minimum as its
                    // zero.
                    YMin1 = System.Math.Round(min);
                    YMax1 = System.Math.Round(max);
                }
            }

            if (trend2Points != null)
            {
                if (trend2Points.Any(p => !double.IsNaN(p.Y)))
                {
                    double min = double.PositiveInfinity;
                    double max = double.NegativeInfinity;
                    foreach (EnergyTrendPoint point in trend2Points.Where(p => !double.IsNaN(p.Y)))
                    {
                        max = System.Math.Max(point.Y, max);
                        min = System.Math.Min(point.Y, min);
                    }

                    double pathY = min - (max - min) * 0.1;

                    List<Point> points = new List<Point>();
                    foreach (EnergyTrendPoint point in trend2Points.Where(p => !double.IsNaN(p.Y)))
                    {
                        points.Add(new Point(point.X.ToOADate(), point.Y));

                        if (xMin > point.X)
                            xMin = point.X;
                        if (xMax < point.X)
                            xMax = point.X;
                    }

                    // The time origin includes the points of both trends, so trend 2 lines up
                    // with trend 1.
                    Vector offset = new Vector(-xMin.ToOADate(), -min);
                    PathGeometry geometry = new PathGeometry();
                    if (points.Any())
                    {
                        Point firstPoint = new Point(points.First().X, pathY);
                        points.Add(new Point(points.Last().X, pathY));
                        geometry.Figures.Add(new PathFigure(firstPoint + offset, new PathSegment[]
                        {
                            new LineSegment(points.First() + offset, false),
                            new PolyLineSegment(points.Skip(1).Take(points.Count - 2).Select(x => x + offset), true),
                            new PolyLineSegment(new Point[] { points.Last() + offset, firstPoint + offset }, false)
                        }, true));
                    }
                    geometry.Freeze();

                    Path2 = geometry;
                    YAxis2Label = yAxis2Label;
                    YMin2 = System.Math.Round(min);
                    YMax2 = System.Math.Round(max);
                }
            }

            // When neither trend has a valid value, the bounds stay at DateTime.MaxValue and
            // DateTime.MinValue before conversion to local time.
            XMin = xMin.ToLocalTime();
            XMax = xMax.ToLocalTime();
        }

        /// <summary>
        /// Both charts must be non-null. The X range is the union of the two charts' ranges. Each
        /// path is reused as is, so each geometry keeps the origin its own chart gave it.
        /// </summary>
        public void Update(SCSimpleDateTimeValueChartViewModel trend, SCSimpleDateTimeValueChartViewModel trend2)
        {
            XMin = trend.MinX < trend2.MinX ? trend.MinX : trend2.MinX;
            XMax = trend.MaxX > trend2.MaxX ? trend.MaxX : trend2.MaxX;
            YMin1 = trend.MinY;
            YMax1 = trend.MaxY;
            YMin2 = trend2.MinY;
            YMax2 = trend2.MaxY;
            Path1 = trend.Path;
            Path2 = trend2.Path;
            YAxisLabel = trend.YAxisLabel;
            YAxis2Label = trend2.YAxisLabel;
        }
    }
}
