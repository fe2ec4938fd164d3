/*
 * Abstract base of the product parts; the XmlInclude list names the derived types so XmlSerializer
 * can write and read them where a ProductPart is declared.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Base class for product parts of the product.
    /// </summary>
    [DataContract]
    [XmlInclude(typeof(ProductChannelsSetting))]
    [XmlInclude(typeof(ProductEvaluationSetting))]
    [XmlInclude(typeof(ProductGeneralSetting))]
    [XmlInclude(typeof(ProductPatternSetting))]
    [XmlInclude(typeof(ProductViewSetting))]
    [XmlInclude(typeof(ProductSnapshotsSetting))]
    public abstract class ProductPart
    {
        protected ProductPart()
        {
        }
    }
}
