/*
 * Product label tied to its own embedded template. The constructor only forwards the product
 * fields and this class's type to ZplLabelProductBase, which uses the type to choose the resource.
 */
using System.Reflection;

namespace EvraFen.ZplLabelPrint.ZplLabels
{
    public class ZplLabelProduct300Dpi102X51 : ZplLabelProductBase
    {
        /// <summary>
        /// Template comes from resource
        /// "EvraFen.ZplLabelPrint.ZplLabels.ZplLabelProduct300Dpi102X51.zpl" embedded in this
        /// assembly.
        /// </summary>
        public ZplLabelProduct300Dpi102X51(string materialNumber, string materialText, string serialNumber = null, string batchNumber = null) 
            : base(Assembly.GetExecutingAssembly(), typeof(ZplLabelProduct300Dpi102X51), materialNumber, materialText, serialNumber, batchNumber) { }
    }
}
