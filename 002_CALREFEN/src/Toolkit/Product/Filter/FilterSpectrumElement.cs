/*
 * Filter element given as a sampled curve that acts as either an upper or a lower limit.
 * CreateLimits turns each sample into a gate point with only that bound set, then lets a wall
 * element interpolate those points at the requested x values.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product.Filter
{
    [DataContract]
    public class FilterSpectrumElement : FilterElement
    {
        public FilterSpectrumElement()
        { }

        public FilterSpectrumElement(double[] xvalues, double[] yvalues, FilterSpectrumLimit limit)
        {
            this.XValues = xvalues;
            this.YValues = yvalues;
            this.Limit = limit;
        }

        [DataMember]
        public double[] XValues { get; set; }

        [DataMember]
        public double[] YValues { get; set; }

        [DataMember]
        public FilterSpectrumLimit Limit { get; set; }

        public override FilterElement Clone()
        {
            return new FilterSpectrumElement((double[])XValues.Clone(), (double[])YValues.Clone(), Limit);
        }

        public override FilterLimits CreateLimits(double[] xValues)
        {
            FilterWallElement wallElement = new FilterWallElement();
            switch (Limit)
            {
                case FilterSpectrumLimit.Upper:
                    // XValues and YValues are paired by index. For example, Upper with x {400,
                    // 500} and y {1, 2} gives points (400, ymax 1) and (500, ymax 2), and the wall
                    // reads their unset lower bounds as negative infinity.
                    for (int i = 0; i < XValues.Length; i++)
                    {
                        wallElement.Points.Add(new FilterGateElement(XValues[i], YValues[i], double.NaN));
                    }
                    break;

                case FilterSpectrumLimit.Lower:
                    for (int i = 0; i < XValues.Length; i++)
                    {
                        wallElement.Points.Add(new FilterGateElement(XValues[i], double.NaN, YValues[i]));
                    }
                    break;

                // Any other limit value adds no points, so the wall returns an empty limit set.
                default:
                    break;
            }

            return wallElement.CreateLimits(xValues);
        }
    }
}
