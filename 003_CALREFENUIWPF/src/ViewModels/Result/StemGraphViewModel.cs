/*
 * Stem-style graph type that adds nothing to the shared GraphViewModel state.
 */
using System.Diagnostics;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    [DebuggerDisplay("{ToString(),nq}")]
    public class StemGraphViewModel : GraphViewModel
    {
        public StemGraphViewModel()
        {
        }
    }
}
