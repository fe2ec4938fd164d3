using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using CALREFEN.Math.Compensation;

namespace CALREFEN.Toolkit.Product.Filter
{
  [DataContract]
  public class FilterWallElement : FilterElement
  {
    #region Constructors

    public FilterWallElement()
    {
      Points = new FilterGateElementCollection();
    }

    public FilterWallElement(FilterGateElementCollection wallPoints)
    {
      Points = wallPoints;
    }

    #endregion

    [XmlArray("Points")]
    [XmlArrayItem("Point")]
    [DataMember]
    public FilterGateElementCollection Points { get; set; }

    public override FilterElement Clone()
    {
      return new FilterWallElement(Points.Clone());
    }

    /// <summary>
    /// Returns an instance of FilterLimits containting the limits stored in the FilterWallElement.
    /// The FilterWallElement may contain any nummber of FilterGateElements. The returned FilterLimits
    /// contains these FilterGateElements as well as all points between them.
    /// </summary>
    /// <param name="xValues">The array of X-values for which to return the FilterLimits</param>
    /// <returns>Instance of FilterLimits which conatin the limits stored in the FilterWallElement.</returns>
    public override FilterLimits CreateLimits(double[] xValues)
    {
      // Points with NaN X are dropped and the rest sorted and cloned, so the fill-ins below never
      // alter the stored points.
      var wallPoints = new FilterGateElementCollection(Points.Where(x => !Double.IsNaN(x.X)).OrderBy(x => x.X)).Clone();

      if (wallPoints.Count == 0)
        return new FilterLimits();

      foreach (FilterGateElement limit in wallPoints)
      {
        if (double.IsNaN(limit.YMax))
          limit.YMax = double.PositiveInfinity;
        if (double.IsNaN(limit.YMin))
          limit.YMin = double.NegativeInfinity;
      }

      var minPoint = wallPoints.First();
      var maxPoint = wallPoints.Last();

      var limitSegment = new FilterGateElementCollection();

      // Only wavelengths inside [first X, last X] produce limits; others are skipped.
      foreach (double lambda in xValues)
      {
        if (lambda < minPoint.X || lambda > maxPoint.X)
        {
          continue;
        }

        FilterGateElement prevOuter = null;
        FilterGateElement nextOuter = null;

        // Finds the first wall point right of lambda; since lambda is at least the minimum, i is
        // never 0 when a match is found.
        for (int i = 0; i < wallPoints.Count; i++)
        {
          if (wallPoints[i].X > lambda)
          {
            nextOuter = wallPoints[i];
            prevOuter = wallPoints[i - 1];
            break;
          }
        }
        // A lambda equal to the last point's X has no point to its right and takes the last
        // point's limits.
        if (prevOuter != null && nextOuter != null)
        {
          // Each bound is interpolated between its two neighbouring wall points only.
          var upperLimit =
            AdaptSpectrumToTargetLambdas.CalculateCubic(new[] { prevOuter.YMax, nextOuter.YMax },
            new[] { prevOuter.X, nextOuter.X },
            new[] { lambda },
            true);

          var lowerLimit =
            AdaptSpectrumToTargetLambdas.CalculateCubic(new[] { prevOuter.YMin, nextOuter.YMin },
            new[] { prevOuter.X, nextOuter.X },
            new[] { lambda },
            true);

          limitSegment.Add(new FilterGateElement(lambda, upperLimit[0], lowerLimit[0]));
        }
        else
        {
          limitSegment.Add(new FilterGateElement(lambda, maxPoint.YMax, maxPoint.YMin));
        }
      }

      // Interpolating with an infinite bound can give NaN, which is turned back into an unbounded
      // limit.
      foreach (FilterGateElement elem in limitSegment)
      {
        if (double.IsNaN(elem.YMax))
          elem.YMax = double.PositiveInfinity;

        if (double.IsNaN(elem.YMin))
          elem.YMin = double.NegativeInfinity;
      }

      return new FilterLimits(limitSegment);
    }
  }

}
