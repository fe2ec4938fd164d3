/*
 * A single filter point: an x with an upper and a lower y bound, where NaN means unset. As a
 * filter element it yields a limit at its own x only, ignoring the requested x values, and turns
 * unset bounds into open infinite ones. Points compare by x.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product.Filter
{
    [DataContract]
    public class FilterGateElement : FilterElement, IComparable<FilterGateElement>
    {
        public FilterGateElement()
        {
            this.X = double.NaN;
            this.YMax = double.NaN;
            this.YMin = double.NaN;
        }

        public FilterGateElement(double x, double ymax, double ymin)
        {
            this.X = x;
            // The argument order is x, ymax, ymin, with the upper bound before the lower one.
            this.YMin = ymin;
            this.YMax = ymax;
        }

        [XmlElement("X")]
        [DataMember]
        public double X { get; set; }

        [XmlElement("YMin")]
        [DataMember]
        public double YMin { get; set; }

        [XmlElement("YMax")]
        [DataMember]
        public double YMax { get; set; }

        public override FilterElement Clone()
        {
            return new FilterGateElement(X, YMax, YMin);
        }

        public override FilterLimits CreateLimits(double[] xValues)
        {
            // A gate without an x gives an empty limit set, which adds nothing when limits are
            // merged.
            if (double.IsNaN(this.X))
            {
                return new FilterLimits();
            }
            double ymin = double.IsNaN(this.YMin) ? double.NegativeInfinity : this.YMin;
            double ymax = double.IsNaN(this.YMax) ? double.PositiveInfinity : this.YMax;
            return new FilterLimits(new FilterGateElement[] {
                new FilterGateElement(X, ymax, ymin)
            });
        }

        public int CompareTo(FilterGateElement other)
        {
            return X.CompareTo(other.X);
        }
    }
}
