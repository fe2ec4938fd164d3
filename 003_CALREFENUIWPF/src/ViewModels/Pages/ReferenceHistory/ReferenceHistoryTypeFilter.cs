/*
 * Record type filter choices for the reference history. Each Description string is built from the
 * enum name and the member name, in the same way as the sibling filter enums.
 */
using CALREFEN.Toolkit.Device;
using System.ComponentModel;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory
{
    public enum ReferenceHistoryTypeFilter
    {
        /// <summary>
        /// All has value 0, the default for an unset filter.
        /// </summary>
        [Description("ReferenceHistoryTypeFilter_All")]
        All,
        [Description("ReferenceHistoryTypeFilter_Complete")]
        Complete,
        [Description("ReferenceHistoryTypeFilter_Maximum")]
        Maximum,
        [Description("ReferenceHistoryTypeFilter_Minimum")]
        Minimum,
        [Description("ReferenceHistoryTypeFilter_Internal")]
        Internal
    }
}
