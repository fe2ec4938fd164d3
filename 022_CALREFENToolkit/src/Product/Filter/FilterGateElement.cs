using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product.Filter
{
  [DataContract]
  public class FilterGateElement : FilterElement, IComparable<FilterGateElement>
  {
    #region Constructors

    public FilterGateElement()
    {
      // NaN marks unset fields; an unset X makes CreateLimits return empty limits.
      X = double.NaN;
      YMax = double.NaN;
      YMin = double.NaN;
    }

    public FilterGateElement(double x, double ymax, double ymin)
    {
      X = x;
      YMin = ymin;
      YMax = ymax;
    }

    #endregion

    #region Properties

    [XmlElement("X")]
    [DataMember]
    public double X { get; set; }

    [XmlElement("YMin")]
    [DataMember]
    public double YMin { get; set; }

    [XmlElement("YMax")]
    [DataMember]
    public double YMax { get; set; }

    #endregion

    public override FilterElement Clone()
    {
      // Constructor order is (x, ymax, ymin), not (x, ymin, ymax).
      return new FilterGateElement(X, YMax, YMin);
    }

    /// <summary>
    /// Returns an instance of FilterLimits containing the limits stored in the FilterGateElement. 
    /// If the X-Value of the element is not set, an empty instance
    /// is returned.
    /// </summary>
    /// <param name="xValues">The FilterGateElement retuns the limits only for the given xData, and not its own X-data</param>
    /// <returns>An instance of FilterLimits containing the limits stored in the FilterGateElement.</returns>
    public override FilterLimits CreateLimits(double[] xValues)
    {
      // A gate ignores xValues and always yields its own single point, even if X is absent from
      // xValues.
      if (double.IsNaN(X))
        return new FilterLimits();

      // An unset bound becomes infinite, so it never tightens the merged limits.
      var ymin = double.IsNaN(YMin) ? double.NegativeInfinity : YMin;
      var ymax = double.IsNaN(YMax) ? double.PositiveInfinity : YMax;

      return new FilterLimits(new[] { new FilterGateElement(X, ymax, ymin) });
    }

    public int CompareTo(FilterGateElement other)
    {
      return X.CompareTo(other.X);
    }
  }

}
