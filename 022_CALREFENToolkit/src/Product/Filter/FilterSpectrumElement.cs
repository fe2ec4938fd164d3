using System.Runtime.Serialization;
using CALREFEN.Common.Exceptions;

namespace CALREFEN.Toolkit.Product.Filter
{
  [DataContract]
  public class FilterSpectrumElement : FilterElement
  {
    #region Constructors

    public FilterSpectrumElement()
    {
    }

    public FilterSpectrumElement(double[] xvalues, double[] yvalues, FilterSpectrumLimit limit)
    {
      XValues = xvalues;
      YValues = yvalues;
      Limit = limit;
    }

    #endregion

    #region Properties

    [DataMember]
    public double[] XValues { get; set; }

    [DataMember]
    public double[] YValues { get; set; }

    [DataMember]
    public FilterSpectrumLimit Limit { get; set; }

    #endregion

    public override FilterElement Clone()
    {
      // Arrays are copied so the clone is independent of this element's data.
      return new FilterSpectrumElement((double[])XValues.Clone(), (double[])YValues.Clone(), Limit);
    }

    /// <summary>
    /// Returns an instance of FilterLimits containing the Limits of the FilterSpectrumElement for the given xValues.
    /// </summary>
    /// <param name="xValues">The xValues for which the FilterLimits will be generated</param>
    /// <returns>The corresponding FilterLimits for the given xValues, and the Limits of the Spectrum.</returns>
    public override FilterLimits CreateLimits(double[] xValues)
    {
      // A reference spectrum becomes a wall whose unused bound is NaN, so it turns infinite and
      // does not restrict.
      var wallPoints = new FilterWallElement();
      FilterSpectrumLimit limit = Limit;
      // Any Limit other than Upper or Lower yields no points and thus empty limits.
      switch (limit)
      {
        case (FilterSpectrumLimit.Upper):
          // Assumes YValues is at least as long as XValues.
          for (int i = 0; i < XValues.Length; i++)
            wallPoints.Points.Add(new FilterGateElement(XValues[i], YValues[i], double.NaN));
          break;
        case (FilterSpectrumLimit.Lower):
          for (int i = 0; i < XValues.Length; i++)
            wallPoints.Points.Add(new FilterGateElement(XValues[i], double.NaN, YValues[i]));
          break;
      }
      return wallPoints.CreateLimits(xValues);
    }
  }

}
