/*
 * Wraps a list of gate points and keeps an array of their X values next to it.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace CALREFEN.Toolkit.Product.Filter
{

  [DataContract]
  public class FilterLimits
  {
    public FilterLimits() : this(new FilterGateElementCollection())
    {
    }

    public FilterLimits(IEnumerable<FilterGateElement> elements)
      : this(new FilterGateElementCollection(elements))
    {
    }

    public FilterLimits(FilterGateElementCollection elements)
    {
      Points = elements;
      // XValues is a snapshot taken here; adding or removing points later does not update it.
      XValues = Points.Select(x => x.X).ToArray();
    }

    [DataMember]
    public FilterGateElementCollection Points { get; private set; }

    public double[] XValues { get; private set; }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
      // XValues is not a DataMember, so it is rebuilt after deserialization; without this it would
      // stay null.
      XValues = Points.Select(x => x.X).ToArray();
    }
  }

}
