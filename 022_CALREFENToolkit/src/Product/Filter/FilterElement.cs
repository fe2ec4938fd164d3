/*
 * Abstract base of the gate, wall and spectrum elements. The KnownType and XmlInclude attributes
 * let both serializers read and write these subclasses through base-typed references.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product.Filter
{

  [KnownType(typeof(FilterGateElement))]
  [KnownType(typeof(FilterWallElement))]
  [KnownType(typeof(FilterSpectrumElement))]
  [DataContract]
  [XmlInclude(typeof(FilterGateElement))]
  [XmlInclude(typeof(FilterWallElement))]
  [XmlInclude(typeof(FilterSpectrumElement))]
  public abstract class FilterElement
  {
    public abstract FilterElement Clone();
    public abstract FilterLimits CreateLimits(double[] xValues);
  }
}
