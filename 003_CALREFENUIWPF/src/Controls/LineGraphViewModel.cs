/*
 * Holds the data for a line graph. Each SetData overload turns raw numbers into points, then on
 * the UI dispatcher builds PathData as one open polyline and sets MinX, MaxX, MinY and MaxY to the
 * extents of those points. Title and the four bounds notify only when their value changes.
 * FilterElements and FilterSpectrum notify on every assignment, which Localize relies on.
 * SetBounds can also be called directly to override the extents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CALREFEN.Toolkit.Product.Filter;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.DrawingEngine;
using CALREFEN.Common.Data;

namespace CALREFEN.UI.WPF.Controls
{
    using Math = System.Math;

    public class LineGraphViewModel : ViewModelBase, ILocalizableViewModel
    {
        private FilterElementCollection _filterElements;
        private SpectrumCollection _filterSpectrum;
        private string _title;
        private double _minX;
        private double _maxX;
        private double _minY;
        private double _maxY;

        public string Title
        {
            get => _title;
            set
            {
                if (value == _title) return;
                _title = value;
                OnPropertyChanged();
            }
        }
        public double MinX
        {
            get => _minX;
            set
            {
                // Doubles are compared with ==, so assigning NaN always notifies, because NaN
                // never equals itself.
                if (value == _minX) return;
                _minX = value;
                OnPropertyChanged();
            }
        }
        public double MaxX
        {
            get => _maxX;
            set
            {
                if (value == _maxX) return;
                _maxX = value;
                OnPropertyChanged();
            }
        }
        public double MinY
        {
            get => _minY;
            set
            {
                if (value == _minY) return;
                _minY = value;
                OnPropertyChanged();
            }
        }
        public double MaxY
        {
            get => _maxY;
            set
            {
                if (value == _maxY) return;
                _maxY = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Written only by SetData. It is null when the last data passed in was empty.
        /// </summary>
        public Geometry PathData { get; private set; }

        public FilterElementCollection FilterElements
        {
            get => _filterElements;
            set
            {
                // There is no equality check, so reassigning the same instance still notifies.
                _filterElements = value;
                OnPropertyChanged();
            }
        }

        public SpectrumCollection FilterSpectrum
        {
            get => _filterSpectrum;
            set
            {
                _filterSpectrum = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// X starts at xMin and grows by xStep per sample: xMin 400, xStep 2 and three values give
        /// X of 400, 402 and 404. Repeated addition can drift slightly from xMin plus i times
        /// xStep.
        /// </summary>
        public void SetData(double xMin, double xStep, double[] yData)
        {
            var points = new List<Point>();
            var x = xMin;
            for (var i = 0; i < yData.Length; i++)
            {
                points.Add(new Point(x, yData[i]));
                x += xStep;
            }
            // Invoke runs synchronously on the application's UI dispatcher, so the geometry is
            // built on the UI thread even when called from a worker.
            (Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher).Invoke(() =>
            {
                PathData = BuildLine(points);
                OnPropertyChanged(nameof(PathData));
                // Empty data gives a null PathData and leaves the previous bounds in place.
                // Skipping SetBounds here also keeps GetBounds from indexing points[0] of an empty
                // list.
                if (PathData != null)
                {
                    SetBounds(GetBounds(points));
                }
            }, DispatcherPriority.Send);
        }
        /// <summary>
        /// Each row becomes one point, with column 0 as X and column 1 as Y; any further columns
        /// are ignored.
        /// </summary>
        public void SetData(double[,] data)
        {
            var points = new List<Point>();
            for (var i = 0; i < data.GetLength(0); i++)
            {
                var x = data[i, 0];
                var y = data[i, 1];
                points.Add(new Point(x, y));
            }
            (Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher).Invoke(() =>
            {
                PathData = BuildLine(points);
                OnPropertyChanged(nameof(PathData));
                if (PathData != null)
                {
                    SetBounds(GetBounds(points));
                }
            }, DispatcherPriority.Send);
        }
        /// <summary>
        /// xValues sets the point count, so yValues must be at least as long.
        /// </summary>
        public void SetData(double[] xValues, double[] yValues)
        {
            var points = new List<Point>();
            for (var i = 0; i < xValues.Length; i++)
            {
                var x = xValues[i];
                var y = yValues[i];
                points.Add(new Point(x, y));
            }
            (Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher).Invoke(() =>
            {
                PathData = BuildLine(points);
                OnPropertyChanged(nameof(PathData));
                if (PathData != null)
                {
                    SetBounds(GetBounds(points));
                }
            }, DispatcherPriority.Send);
        }

        /// <summary>
        /// A Rect's Top holds the smaller Y, so it maps to MinY. Each setter notifies only when its
        /// value changes.
        /// </summary>
        public void SetBounds(Rect bounds)
        {
            MinX = bounds.Left;
            MaxX = bounds.Right;
            MinY = bounds.Top;
            MaxY = bounds.Bottom;
        }

        private Rect GetBounds(List<Point> points)
        {
            // Needs at least one point. Math.Min and Math.Max propagate NaN, so a single NaN
            // coordinate makes that bound NaN, unlike FilterHelper, which skips NaN.
            var minX = points[0].X;
            var maxX = points[0].X;
            var minY = points[0].Y;
            var maxY = points[0].Y;
            for (var i = 1; i < points.Count; i++)
            {
                minX = Math.Min(minX, points[i].X);
                maxX = Math.Max(maxX, points[i].X);
                minY = Math.Min(minY, points[i].Y);
                maxY = Math.Max(maxY, points[i].Y);
            }

            // The two-corner Rect constructor orders the corners itself.
            return new Rect(new Point(minX, minY), new Point(maxX, maxY));
        }

        private StreamGeometry BuildLine(List<Point> points)
        {
            StreamGeometry streamGeometry = null;

            if (points.Count > 0)
            {
                streamGeometry = new StreamGeometry();

                using StreamGeometryContext streamGeometryContext = streamGeometry.Open();
                // Starts an open, unfilled figure at the first point. A single point gives a
                // figure with no lines.
                streamGeometryContext.BeginFigure(points[0], isFilled: false, isClosed: false);

                for (var i = 1; i < points.Count; i++)
                {
                    streamGeometryContext.LineTo(points[i], isStroked: true, isSmoothJoin: true);
                }
            }

            return streamGeometry;
        }

        public void Localize()
        {
            // Assigning null and then the same instance gives bound targets a real value change
            // each time. Anything bound to FilterElements therefore picks the collection up again,
            // so text localized at draw time can be rebuilt.
            var t = FilterElements;
            FilterElements = null;
            FilterElements = t;
        }
    }
}
