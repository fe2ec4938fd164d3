// Stand-in for the SciChart WPF chart library (not served here): data series that keep their
// columns of values.
using System;
using System.Collections.Generic;
using System.Linq;
using Abt.Controls.SciChart.Visuals;

namespace Abt.Controls.SciChart.Model.DataSeries
{
    public interface ISeriesColumn<T> : IList<T>
    {
        void AddRange(IEnumerable<T> values);
        void RemoveRange(int index, int count);
    }

    public class SeriesColumn<T> : List<T>, ISeriesColumn<T>
    {
    }

    public interface IDataSeries
    {
        string SeriesName { get; set; }
        int Count { get; }
        ISurface ParentSurface { get; set; }
        void Clear();
        IRange GetWindowedYRange(IRange xRange);
    }

    public interface IDataSeries<TX, TY> : IDataSeries where TX : IComparable where TY : IComparable
    {
        IList<TX> XValues { get; }
        IList<TY> YValues { get; }
        void Append(TX x, TY y);
        void Append(IEnumerable<TX> x, IEnumerable<TY> y);
    }

    public interface IXyDataSeries<TX, TY> : IDataSeries<TX, TY> where TX : IComparable where TY : IComparable
    {
    }

    /// <summary>
    /// How FindIndex matches an X value that is not in the series.
    /// </summary>
    public enum SearchMode
    {
        Exact,
        Nearest,
        RoundDown,
        RoundUp
    }

    /// <summary>
    /// Series of X values with one or more Y columns; derived series clear their own columns.
    /// </summary>
    public abstract class DataSeries<TX, TY> : IDataSeries<TX, TY> where TX : IComparable where TY : IComparable
    {
        protected ISeriesColumn<TX> _xColumn = new SeriesColumn<TX>();
        protected ISeriesColumn<TY> _yColumn = new SeriesColumn<TY>();

        public string SeriesName { get; set; }
        public ISurface ParentSurface { get; set; }
        public bool AcceptsUnsortedData { get; set; }
        public int FifoCapacity { get; set; }
        public int Count => _xColumn.Count;
        public IList<TX> XValues => _xColumn;
        public IList<TY> YValues => _yColumn;
        public bool HasValues => Count > 0;
        public TX XMin => _xColumn.Count == 0 ? default : _xColumn.Min();
        public TX XMax => _xColumn.Count == 0 ? default : _xColumn.Max();

        /// <summary>Range of the X values; with no values Min lies above Max, so it is not defined.</summary>
        public IRange XRange => ToRange(_xColumn);

        /// <summary>Range of the Y values; with no values Min lies above Max, so it is not defined.</summary>
        public IRange YRange => ToRange(_yColumn);

        public void Append(TX x, TY y)
        {
            _xColumn.Add(x);
            _yColumn.Add(y);
        }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            _xColumn.AddRange(x);
            _yColumn.AddRange(y);
        }

        /// <summary>Removes count points from index on, in every column.</summary>
        public virtual void RemoveRange(int index, int count)
        {
            _xColumn.RemoveRange(index, count);
            _yColumn.RemoveRange(index, count);
        }

        /// <summary>
        /// Index of x in the ascending X values: Exact gives -1 where x is not there, Nearest the
        /// closest value, RoundDown the last value not above x and RoundUp the first value not
        /// below x (-1 where there is none).
        /// </summary>
        public int FindIndex(IComparable x, SearchMode searchMode = SearchMode.Exact)
        {
            var down = -1;
            while (down + 1 < _xColumn.Count && _xColumn[down + 1].CompareTo(x) <= 0)
                down++;
            if (down >= 0 && _xColumn[down].CompareTo(x) == 0)
                return down;
            var up = down + 1 < _xColumn.Count ? down + 1 : -1;
            switch (searchMode)
            {
                case SearchMode.RoundDown:
                    return down;
                case SearchMode.RoundUp:
                    return up;
                case SearchMode.Nearest:
                    if (down < 0 || up < 0)
                        return down < 0 ? up : down;
                    var value = Convert.ToDouble(x);
                    return value - Convert.ToDouble(_xColumn[down]) <= Convert.ToDouble(_xColumn[up]) - value ? down : up;
                default:
                    return -1;
            }
        }

        private static IRange ToRange<T>(IList<T> values) where T : IComparable
        {
            if (typeof(T) == typeof(DateTime))
                return values.Count == 0 ? new DateRange(DateTime.MaxValue, DateTime.MinValue) : new DateRange((DateTime)(object)values.Min(), (DateTime)(object)values.Max());
            var doubles = values.Select(v => Convert.ToDouble(v)).Where(v => !double.IsNaN(v)).ToList();
            return doubles.Count == 0 ? new DoubleRange(double.PositiveInfinity, double.NegativeInfinity) : new DoubleRange(doubles.Min(), doubles.Max());
        }

        public void Clear()
        {
            ClearColumns();
        }

        protected virtual void ClearColumns()
        {
            _xColumn.Clear();
            _yColumn.Clear();
        }

        /// <summary>
        /// Range of the Y values whose X lies in xRange.
        /// </summary>
        public virtual IRange GetWindowedYRange(IRange xRange)
        {
            var ys = _xColumn.Select((x, i) => (x, i))
                             .Where(p => xRange == null || (p.x.CompareTo(xRange.Min) >= 0 && p.x.CompareTo(xRange.Max) <= 0))
                             .Select(p => Convert.ToDouble(_yColumn[p.i]))
                             .Where(y => !double.IsNaN(y))
                             .ToList();
            return ys.Count == 0 ? new DoubleRange() : new DoubleRange(ys.Min(), ys.Max());
        }
    }

    public class XyDataSeries<TX, TY> : DataSeries<TX, TY>, IXyDataSeries<TX, TY> where TX : IComparable where TY : IComparable
    {
    }

    public class XyyDataSeries<TX, TY> : DataSeries<TX, TY> where TX : IComparable where TY : IComparable
    {
        protected ISeriesColumn<TY> _y1Column = new SeriesColumn<TY>();

        public IList<TY> Y1Values => _y1Column;

        public void Append(TX x, TY y, TY y1)
        {
            _xColumn.Add(x);
            _yColumn.Add(y);
            _y1Column.Add(y1);
        }

        protected override void ClearColumns()
        {
            base.ClearColumns();
            _y1Column.Clear();
        }

        public override void RemoveRange(int index, int count)
        {
            base.RemoveRange(index, count);
            _y1Column.RemoveRange(index, count);
        }
    }

    /// <summary>
    /// Open, high, low and close values per X; the close values are the Y column.
    /// </summary>
    public class OhlcDataSeries<TX, TY> : DataSeries<TX, TY> where TX : IComparable where TY : IComparable
    {
        public IList<TY> OpenValues { get; } = new SeriesColumn<TY>();
        public IList<TY> HighValues { get; } = new SeriesColumn<TY>();
        public IList<TY> LowValues { get; } = new SeriesColumn<TY>();
        public IList<TY> CloseValues => _yColumn;

        public void Append(TX x, TY open, TY high, TY low, TY close)
        {
            _xColumn.Add(x);
            OpenValues.Add(open);
            HighValues.Add(high);
            LowValues.Add(low);
            _yColumn.Add(close);
        }
    }

    public interface IPointSeries
    {
        int Count { get; }
        IList<double> XValues { get; }
        IList<double> YValues { get; }
    }
}
