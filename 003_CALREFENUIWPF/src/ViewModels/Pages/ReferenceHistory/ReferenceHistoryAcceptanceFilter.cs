/*
 * Acceptance filter choices for the reference history. Each Description attribute holds a string
 * built from the enum name and the member name.
 */
using CALREFEN.Toolkit.Device;
using System.ComponentModel;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory
{
    public enum ReferenceHistoryAcceptanceFilter
    {
        /// <summary>
        /// All has value 0, the default when no filter has been chosen.
        /// </summary>
        [Description("ReferenceHistoryAcceptanceFilter_All")]
        All,
        [Description("ReferenceHistoryAcceptanceFilter_Accepted")]
        Accepted,
        [Description("ReferenceHistoryAcceptanceFilter_Rejected")]
        Rejected
    }
}
