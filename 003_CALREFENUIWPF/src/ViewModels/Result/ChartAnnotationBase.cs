/*
 * Base for chart annotations; BelowChart changes raise no notification.
 */
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Result;

public abstract class ChartAnnotationBase : ViewModelBase {
    public bool BelowChart { get; set; }
}
