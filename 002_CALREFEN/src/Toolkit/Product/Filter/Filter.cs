/*
 * Product filter made of filter elements plus a preprocessing type, along with the limit set those
 * elements produce. CreateFilterLimits asks each element for limits at the given x values and
 * merges them into one set sorted by x. Points at the same x are narrowed to the tightest bounds:
 * the lowest YMax and the highest YMin. FilterLimits keeps its point collection together with an x
 * array derived from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product.Filter
{
    [DataContract]
    public class Filter
    {
        public Filter()
        {
            this.PreProcessType = FilterPreProcessType.None;
            this.Elements = new FilterElementCollection();
        }

        public Filter(FilterPreProcessType type)
        {
            this.PreProcessType = type;
            this.Elements = new FilterElementCollection();
        }

        public Filter(IEnumerable<FilterElement> elements)
        {
            this.PreProcessType = FilterPreProcessType.None;
            this.Elements = new FilterElementCollection(elements);
        }

        public Filter(IEnumerable<FilterElement> elements, FilterPreProcessType type)
        {
            this.PreProcessType = type;
            this.Elements = new FilterElementCollection(elements);
        }

        [XmlElement("PreProcessType")]
        [DataMember]
        public FilterPreProcessType PreProcessType { get; set; }

        [XmlArray("FilterElements"), XmlArrayItem("FilterElement")]
        [DataMember]
        public FilterElementCollection Elements { get; set; }

        public Filter Clone()
        {
            // The elements are deep-copied through each element's own Clone, while the
            // preprocessing type is copied as a value.
            return new Filter(Elements.Clone(), PreProcessType);
        }

        public void Add(FilterElement filterElement)
        {
            this.Elements.Add(filterElement);
        }

        public void Clear()
        {
            this.Elements.Clear();
        }

        public FilterLimits CreateFilterLimits(double[] xValues)
        {
            List<FilterLimits> limits = new List<FilterLimits>();
            foreach (FilterElement element in Elements)
            {
                FilterLimits calculatedLimits = element.CreateLimits(xValues);
                limits.Add(calculatedLimits);
            }

            FilterGateElementCollection collectedPoints = new FilterGateElementCollection();

            foreach (FilterLimits limit in limits)
            {
                foreach (FilterGateElement newPoint in limit.Points)
                {
                    // X values are matched by exact double equality, so 500.0 and 500.0000001 stay
                    // separate points. This linear lookup runs once per incoming point, so the
                    // merge grows quadratically with the number of points.
                    FilterGateElement existingPoint = collectedPoints.FirstOrDefault(x => x.X.Equals(newPoint.X));
                    if (existingPoint == null)
                    {
                        // The first point seen at an x is stored itself, and later points narrow
                        // that object in place. The gate and wall elements build new points inside
                        // CreateLimits, so the stored points are not the element's own.
                        collectedPoints.Add(newPoint);
                    }
                    else
                    {
                        // Example: bounds of ymax 10, ymin 2 and ymax 8, ymin 3 at the same x
                        // merge to ymax 8, ymin 3. Comparisons with NaN are false, so a NaN bound
                        // never replaces an existing one.
                        if (newPoint.YMax < existingPoint.YMax)
                        {
                            existingPoint.YMax = newPoint.YMax;
                        }
                        if (newPoint.YMin > existingPoint.YMin)
                        {
                            existingPoint.YMin = newPoint.YMin;
                        }
                    }
                }
            }
            return new FilterLimits(collectedPoints.OrderBy(x => x.X));
        }
    }

    [DataContract]
    public class FilterLimits
    {
        public FilterLimits()
            : this(new FilterGateElementCollection())
        {
        }

        public FilterLimits(IEnumerable<FilterGateElement> elements)
            : this(new FilterGateElementCollection(elements))
        {
        }

        public FilterLimits(FilterGateElementCollection elements)
        {
            this.Points = elements;
            // XValues is a snapshot taken here, so later changes to Points do not update it.
            this.XValues = this.Points.Select(x => x.X).ToArray();
        }

        [DataMember]
        public FilterGateElementCollection Points { get; private set; }

        public double[] XValues { get; private set; }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // XValues has no DataMember attribute and is not serialized, so it is rebuilt from the
            // deserialized points.
            this.XValues = this.Points.Select(x => x.X).ToArray();
        }
    }

    /// <summary>
    /// Pairs the lambdas array with a preprocessing type. It defines no Equals or GetHashCode, so
    /// two keys are equal only if they are the same instance.
    /// </summary>
    public class CacheKey
    {
        public CacheKey(double[] lambdas, FilterPreProcessType preProcessType)
        {
            this.Lambdas = lambdas;
            this.PreProcessType = preProcessType;
        }

        public double[] Lambdas { get; private set; }

        public FilterPreProcessType PreProcessType { get; private set; }
    }
}
