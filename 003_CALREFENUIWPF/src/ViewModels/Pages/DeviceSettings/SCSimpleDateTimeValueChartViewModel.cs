/*
 * Turns one time-value trend into a frozen filled geometry and the axis bounds for a chart. The
 * EnergyTrend overload copies the trend's points into a list and hands them to the list overload.
 * The list overload either resets the chart when there is no data, or computes the range, builds
 * the path shifted to a zero origin and sets the bounds. Each setter raises a change notification
 * only when its value changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using CALREFEN.Babel;
using CALREFEN.Referencing;
using CALREFEN.UI.WPF.ViewModels.Result;


namespace CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings
{
    public class SCSimpleDateTimeValueChartViewModel : SCChartViewModelBase
    {
        private bool _isVisible = true;
        private LazyLocalizationString _yAxisLabel;
        private DateTime _minX;
        private DateTime _maxX;
        private double _minY;
        private double _maxY;
        private PathGeometry _path;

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

        public DateTime MinX
        {
            get => _minX;
            set
            {
                if (value == _minX)
                    return;
                _minX = value;
                OnPropertyChanged();
            }
        }

        public DateTime MaxX
        {
            get => _maxX;
            set
            {
                if (value == _maxX)
                    return;
                _maxX = value;
                OnPropertyChanged();
            }
        }

        public double MinY
        {
            get => _minY;
            set
            {
                if (value == _minY)
                    return;
                _minY = value;
                OnPropertyChanged();
            }
        }

        public double MaxY
        {
            get => _maxY;
            set
            {
                if (value == _maxY)
                    return;
                _maxY = value;
                OnPropertyChanged();
            }
        }

        public PathGeometry Path
        {
            get => _path;
            set
            {
                if (ReferenceEquals(value, _path))
                    return;
                _path = value;
                OnPropertyChanged();
            }
        }

        public void Update(EnergyTrend energyTrend, LazyLocalizationString yAxisLabel)
        {
            // A null trend passes a null list, which takes the reset branch below.
            Update(energyTrend?.Points.ToList(), yAxisLabel);
        }

        public void Update(List<EnergyTrendPoint> trendPoints, LazyLocalizationString yAxisLabel)
        {
            // With no usable values, the path and graphs are cleared and the Y range is set to 0
            // to 1. The X bounds are set inverted, MaxValue to MinValue, and the label keeps its
            // previous value.
            if (trendPoints == null || trendPoints.All(p => double.IsNaN(p.Y)))
            {
                Graphs = null;
                Path = null;
                MinX = DateTime.MaxValue;
                MaxX = DateTime.MinValue;
                MaxY = 1;
                MinY = 0;
                return;
            }

            DateTime xMin = DateTime.MaxValue;
            DateTime xMax = DateTime.MinValue;

            double min = double.PositiveInfinity;
            double max = double.NegativeInfinity;
            foreach (EnergyTrendPoint point in trendPoints.Where(p => !double.IsNaN(p.Y)))
            {
                max = System.Math.Max(point.Y, max);
                min = System.Math.Min(point.Y, min);
            }

            // The gap below the minimum is 10% of the range, but at least 0.1. Values from 5 to 5
            // give a pathY of 4.9, and values from 0 to 50 give -5.
            double offsetMaxY = System.Math.Max(1, max - min) * 0.1;
            double pathY = min - offsetMaxY;

            List<Point> points = new List<Point>();
            foreach (EnergyTrendPoint point in trendPoints.Where(p => !double.IsNaN(p.Y)))
            {
                // X becomes OLE Automation days, the same unit the offset below uses.
                points.Add(new Point(point.X.ToOADate(), point.Y));

                if (xMin > point.X)
                    xMin = point.X;
                if (xMax < point.X)
                    xMax = point.X;
            }

            // Shifting by the earliest time and the minimum puts the first sample at X 0 and the
            // lowest value at Y 0, so the path's origin matches the MinX and MinY set below.
            Vector offset = new Vector(-xMin.ToOADate(), -min);
            PathGeometry geometry = new PathGeometry();
            if (points.Any())
            {
                Point firstPoint = new Point(points.First().X, pathY);
                // The added baseline end gives n + 1 points. Skipping one and taking Count - 2
                // leaves samples 2 through n for the stroked line. The unstroked steps to and from
                // the baseline close the filled area.
                points.Add(new Point(points.Last().X, pathY));
                geometry.Figures.Add(new PathFigure(firstPoint + offset, new PathSegment[]
                {
                    new LineSegment(points.First() + offset, false),
                    new PolyLineSegment(points.Skip(1).Take(points.Count - 2).Select(x => x + offset), true),
                    new PolyLineSegment(new Point[] { points.Last() + offset, firstPoint + offset }, false)
                }, true));
            }
            geometry.Freeze();

            Path = geometry;
            YAxisLabel = yAxisLabel;
            // Times are shown in local time, while the path's X values come from the unconverted
            // times.
            MinX = xMin.ToLocalTime();
            MaxX = xMax.ToLocalTime();
            // Rounding uses Math.Round's to-even default, so 2.5 gives 2.
            MinY = System.Math.Round(min);
            MaxY = System.Math.Round(max);
        }
    }
}
