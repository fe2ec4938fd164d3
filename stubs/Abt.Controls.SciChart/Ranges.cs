// Stand-in for the SciChart WPF chart library (not served here): only the members the project
// calls. Ranges, data series and axes hold their values; the surface draws nothing.
using System;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals.Axes")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals.RenderableSeries")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.ChartModifiers")]

namespace Abt.Controls.SciChart
{
    public interface IRange : ICloneable
    {
        IComparable Min { get; set; }
        IComparable Max { get; set; }
        bool IsDefined { get; }
        bool IsZero { get; }
        DoubleRange AsDoubleRange();
        IRange SetMinMax(double min, double max);
    }

    public interface IRange<T> : IRange where T : IComparable
    {
        new T Min { get; set; }
        new T Max { get; set; }
        T Diff { get; }
    }

    /// <summary>
    /// Range between Min and Max, converted to double for arithmetic.
    /// </summary>
    public abstract class RangeBase<T> : IRange<T> where T : IComparable
    {
        protected RangeBase()
        {
        }

        protected RangeBase(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; set; }
        public T Max { get; set; }
        public abstract T Diff { get; }

        IComparable IRange.Min
        {
            get => Min;
            set => Min = (T)value;
        }

        IComparable IRange.Max
        {
            get => Max;
            set => Max = (T)value;
        }

        /// <summary>
        /// Only the order of Min and Max is checked, so a DoubleRange with NaN or infinite ends can
        /// still count as defined; SciChart's DoubleRange also requires both ends to be real
        /// numbers.
        /// </summary>
        public bool IsDefined => Min != null && Max != null && Min.CompareTo(Max) <= 0;
        public bool IsZero => Min != null && Min.CompareTo(Max) == 0;
        public abstract DoubleRange AsDoubleRange();
        public abstract IRange SetMinMax(double min, double max);

        /// <summary>A range of the same type with the same Min and Max.</summary>
        public object Clone() => MemberwiseClone();

        public override string ToString() => $"{Min}, {Max}";
    }

    public class DoubleRange : RangeBase<double>
    {
        public DoubleRange()
        {
        }

        public DoubleRange(double min, double max)
            : base(min, max)
        {
        }

        public override double Diff => Max - Min;
        public override DoubleRange AsDoubleRange() => new DoubleRange(Min, Max);

        public override IRange SetMinMax(double min, double max)
        {
            Min = min;
            Max = max;
            return this;
        }
    }

    public class DateRange : RangeBase<DateTime>
    {
        public DateRange()
        {
        }

        public DateRange(DateTime min, DateTime max)
            : base(min, max)
        {
        }

        public override DateTime Diff => new DateTime((Max - Min).Ticks);
        public override DoubleRange AsDoubleRange() => new DoubleRange(Min.Ticks, Max.Ticks);

        public override IRange SetMinMax(double min, double max)
        {
            Min = new DateTime((long)min);
            Max = new DateTime((long)max);
            return this;
        }
    }

    public class IndexRange : RangeBase<int>
    {
        public IndexRange(int min, int max)
            : base(min, max)
        {
        }

        public override int Diff => Max - Min;
        public override DoubleRange AsDoubleRange() => new DoubleRange(Min, Max);

        public override IRange SetMinMax(double min, double max)
        {
            Min = (int)min;
            Max = (int)max;
            return this;
        }
    }

    public enum AutoRange
    {
        Once,
        Always,
        Never
    }

    public interface ISuspendable
    {
        bool IsSuspended { get; }
        Visuals.IUpdateSuspender SuspendUpdates();
    }
}

namespace Abt.Controls.SciChart.Common.Extensions
{
    public static class RangeExtensions
    {
        /// <summary>
        /// The smallest range that holds both ranges, in double values.
        /// </summary>
        public static DoubleRange Union(this IRange range, IRange other)
        {
            var a = range.AsDoubleRange();
            var b = other.AsDoubleRange();
            return new DoubleRange(System.Math.Min(a.Min, b.Min), System.Math.Max(a.Max, b.Max));
        }
    }
}
