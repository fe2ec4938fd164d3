/*
 * Abstract base of filter elements. The include and known-type attributes let the XML and
 * data-contract serializers handle the gate, wall and spectrum subclasses through this base type.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product.Filter
{
    [XmlInclude(typeof(FilterGateElement))]
    [XmlInclude(typeof(FilterWallElement))]
    [XmlInclude(typeof(FilterSpectrumElement))]
    [DataContract]
    [KnownType(typeof(FilterGateElement))]
    [KnownType(typeof(FilterWallElement))]
    [KnownType(typeof(FilterSpectrumElement))]
    public abstract class FilterElement
    {
        public abstract FilterElement Clone();

        public abstract FilterLimits CreateLimits(double[] xValues);
    }
}
