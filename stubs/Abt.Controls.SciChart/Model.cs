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
    }

    public interface IXyDataSeries<TX, TY> : IDataSeries<TX, TY> where TX : IComparable where TY : IComparable
    {
        void Append(TX x, TY y);
        void Append(IEnumerable<TX> x, IEnumerable<TY> y);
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
