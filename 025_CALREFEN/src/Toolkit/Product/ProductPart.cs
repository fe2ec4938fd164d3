/*
 * Abstract base of the product setting parts; the XmlInclude attributes let XmlSerializer read and
 * write the seven listed derived types wherever a ProductPart is declared.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Math.Calculation;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Data;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    [XmlInclude(typeof(ProductCalculationSetting))]
    [XmlInclude(typeof(ProductChannelsSetting))]
    [XmlInclude(typeof(ProductEvaluationSetting))]
    [XmlInclude(typeof(ProductGeneralSetting))]
    [XmlInclude(typeof(ProductPatternSetting))]
    [XmlInclude(typeof(ProductViewSetting))]
    [XmlInclude(typeof(ProductSnapshotsSetting))]
    public abstract class ProductPart
    {
        /// <summary>
        /// Only derived part types can call this constructor.
        /// </summary>
        protected ProductPart()
        {
        }
    }
}
