/*
 * Product label tied to its own embedded template. Its constructor passes the product fields and
 * its own type to ZplLabelProductBase, which uses that type to pick the embedded resource.
 */
using System.Reflection;

namespace EvraFen.ZplLabelPrint.ZplLabels
{
    public class ZplLabelProduct300Dpi62X29 : ZplLabelProductBase
    {
        /// <summary>
        /// Template comes from resource
        /// "EvraFen.ZplLabelPrint.ZplLabels.ZplLabelProduct300Dpi62X29.zpl" embedded in this
        /// assembly.
        /// </summary>
        public ZplLabelProduct300Dpi62X29(string materialNumber, string materialText, string serialNumber = null, string batchNumber = null) 
            : base(Assembly.GetExecutingAssembly(), typeof(ZplLabelProduct300Dpi62X29), materialNumber, materialText, serialNumber, batchNumber) { }
    }
}
