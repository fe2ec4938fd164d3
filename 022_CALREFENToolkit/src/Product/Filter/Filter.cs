/*
 * A filter is a pre-process type plus a list of elements, serializable through both DataContract
 * and XmlSerializer attributes. CreateFilterLimits asks every element for its limits over the same
 * x values and intersects them point by point. Clone copies the element list element by element,
 * so edits to the copy leave the source untouched.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using CALREFEN.Common.Data;


namespace CALREFEN.Toolkit.Product.Filter
{
  [DataContract]
  public class Filter
  {
    public Filter()
    {
      PreProcessType = FilterPreProcessType.None;
      Elements = new FilterElementCollection();
    }

    public Filter(FilterPreProcessType type)
    {
      PreProcessType = type;
      Elements = new FilterElementCollection();
    }

    public Filter(IEnumerable<FilterElement> elements)
    {
      PreProcessType = FilterPreProcessType.None;
      Elements = new FilterElementCollection(elements);
    }

    public Filter(IEnumerable<FilterElement> elements, FilterPreProcessType type)
    {
      PreProcessType = type;
      Elements = new FilterElementCollection(elements);
    }

    [XmlElement("PreProcessType")]
    [DataMember]
    public FilterPreProcessType PreProcessType { get; set; }

    [XmlArray("FilterElements")]
    [XmlArrayItem("FilterElement")]
    [DataMember]
    public FilterElementCollection Elements { get; set; }

    /// <summary>
    /// Clones the filter.
    /// </summary>
    /// <returns></returns>
    public Filter Clone()
    {
      return new Filter(Elements.Clone(), PreProcessType);
    }

    public void Add(FilterElement filterElement)
    {
      Elements.Add(filterElement);
    }

    public void Clear()
    {
      Elements.Clear();
    }

    /// <summary>
    /// Merges the FilterLimits for all Elements of the Filter and returns the combined filter limits.
    /// </summary>
    /// <param name="xValues">The xValues of the FilterGate or FilterWall</param>
    /// <returns>Filterlimits corresponding to the Filter</returns>
    public FilterLimits CreateFilterLimits(double[] xValues)
    {
      // Each element turns the shared xValues into its own set of gate points; an element may
      // return none.
      var limits = new List<FilterLimits>();
      foreach (var element in Elements)
      {
        var limit = element.CreateLimits(xValues);
        limits.Add(limit);
      }

      var mergedElements = new FilterGateElementCollection();

      foreach (var limitSegment in limits)
      {
        foreach (var element in limitSegment.Points)
        {
          // X values are matched by exact double equality, so two X values that differ only by
          // rounding stay as separate points.
          var filterElement = mergedElements.FirstOrDefault(x => x.X.Equals(element.X));
          if (filterElement == null)
          {
            // The point object itself is stored, not a copy, so later merges change it in place
            // inside that element's FilterLimits.
            mergedElements.Add(element);
          }
          else
          {
            // Keeping the smaller YMax and larger YMin intersects the bands: points (500, YMax 2,
            // YMin 0) and (500, YMax 1.5, YMin 0.2) merge to (500, 1.5, 0.2).
            if (element.YMax < filterElement.YMax)
              filterElement.YMax = element.YMax;
            if (element.YMin > filterElement.YMin)
              filterElement.YMin = element.YMin;
          }
        }
      }
      // Points are returned sorted by X; a filter with no elements yields an empty FilterLimits.
      return new FilterLimits(mergedElements.OrderBy(x => x.X));
    }




  }
}
