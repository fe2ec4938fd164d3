/*
 * Filter element defined by a polyline of gate points that is resampled at the requested x values.
 * CreateLimits works on a sorted copy of the points that have an x, opening any unset bound to
 * infinity. For each requested x inside the covered range, it interpolates both bounds between the
 * two points around it. Requested x values outside the range get no limit point.
 */
using CALREFEN.Math.Compensation;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product.Filter
{
    [DataContract]
    public class FilterWallElement : FilterElement
    {
        public FilterWallElement()
            : base()
        {
            this.Points = new FilterGateElementCollection();
        }

        public FilterWallElement(FilterGateElementCollection wallPoints)
            : base()
        {
            this.Points = wallPoints;
        }

        [XmlArray("Points")]
        [XmlArrayItem("Point")]
        [DataMember]
        public FilterGateElementCollection Points { get; set; }

        public override FilterElement Clone()
        {
            return new FilterWallElement(this.Points.Clone());
        }

        public override FilterLimits CreateLimits(double[] xValues)
        {
            // Points without an x are dropped and the rest are sorted. Clone makes the infinity
            // substitution below change copies rather than the stored points.
            FilterGateElementCollection pointCollection = new FilterGateElementCollection(this.Points.Where(x => !double.IsNaN(x.X)).OrderBy(x => x.X)).Clone();

            if (pointCollection.Count == 0)
            {
                return new FilterLimits();
            }

            foreach (var point in pointCollection)
            {
                if (double.IsNaN(point.YMax))
                {
                    point.YMax = double.PositiveInfinity;
                }
                if (double.IsNaN(point.YMin))
                {
                    point.YMin = double.NegativeInfinity;
                }
            }
            FilterGateElement first = pointCollection.First();
            FilterGateElement last = pointCollection.Last();
            FilterGateElementCollection results = new FilterGateElementCollection();
            // Example: with points at 400 and 500, requested x {350, 450, 500} yield limit points
            // at 450 and 500 only.
            foreach (double newXValue in xValues)
            {
                // The bounds are inclusive here, but the search below looks for a strictly greater
                // X, so an X equal to the last point finds no upper neighbour and takes the last
                // point's bounds directly.
                if (newXValue < first.X || newXValue > last.X)
                {
                    continue;
                }

                FilterGateElement lowerElement = null;
                FilterGateElement upperElement = null;
                for (int i = 0; i < pointCollection.Count; i++)
                {
                    if (pointCollection[i].X > newXValue)
                    {
                        upperElement = pointCollection[i];
                        // i is never 0 here, because the first point's x is at most newXValue, so
                        // i - 1 is always a valid index.
                        lowerElement = pointCollection[i - 1];
                        break;
                    }
                }
                if (lowerElement != null && upperElement != null)
                {
                    // Each bound is interpolated separately, from just the two neighbouring
                    // points.
                    double[] ymax = AdaptSpectrumToTargetLambdas.CalculateCubic(new double[] { lowerElement.YMax, upperElement.YMax }, new double[] { lowerElement.X, upperElement.X }, new double[] { newXValue }, true);
                    double[] ymin = AdaptSpectrumToTargetLambdas.CalculateCubic(new double[] { lowerElement.YMin, upperElement.YMin }, new double[] { lowerElement.X, upperElement.X }, new double[] { newXValue }, true);

                    results.Add(new FilterGateElement(newXValue, ymax[0], ymin[0]));
                }
                else
                {
                    results.Add(new FilterGateElement(newXValue, last.YMax, last.YMin));
                }
            }
            // Any NaN bound coming out of the interpolation is opened to infinity, so the returned
            // limits never carry NaN.
            foreach (var result in results)
            {
                if (double.IsNaN(result.YMax))
                {
                    result.YMax = double.PositiveInfinity;
                }
                if (double.IsNaN(result.YMin))
                {
                    result.YMin = double.NegativeInfinity;
                }
            }
            return new FilterLimits(results);
        }
    }
}
