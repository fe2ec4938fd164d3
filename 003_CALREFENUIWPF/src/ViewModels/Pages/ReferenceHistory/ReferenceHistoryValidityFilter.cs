/*
 * Validity filter choices for the reference history. Each Description string follows the pattern
 * of the enum name, an underscore, then the member name.
 */
using CALREFEN.Toolkit.Device;
using System.ComponentModel;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory
{
    public enum ReferenceHistoryValidityFilter
    {
        /// <summary>
        /// All has value 0, the default for an unset filter.
        /// </summary>
        [Description("ReferenceHistoryValidityFilter_All")]
        All,
        [Description("ReferenceHistoryValidityFilter_Valid")]
        Valid,
        [Description("ReferenceHistoryValidityFilter_Unsafe")]
        Unsafe,
        [Description("ReferenceHistoryValidityFilter_Invalid")]
        Invalid
    }
}
