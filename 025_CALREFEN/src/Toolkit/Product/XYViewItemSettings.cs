/*
 * Declares a data-contract view item setting with no state of its own, whose two Clone methods
 * both return a fresh default instance through the base-typed override.
 */
using CALREFEN.Common;
using CALREFEN.Toolkit.Product;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    public class XYViewItemSettings : ViewItemSettingBase, ICloneable<XYViewItemSettings>
    {
        public XYViewItemSettings() : base()
        {
        }

        public override ViewItemSettingBase Clone()
        {
            return new XYViewItemSettings();
        }

        XYViewItemSettings ICloneable<XYViewItemSettings>.Clone()
        {
            return (XYViewItemSettings)Clone();
        }
    }
}
