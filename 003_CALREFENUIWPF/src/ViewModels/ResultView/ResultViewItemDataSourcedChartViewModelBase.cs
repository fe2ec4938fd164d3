/*
 * Adds an optional auto-scaling toggle to a chart cell's context menu. Each time the menu is about
 * to open, an entry is appended if the subclass turns on CanApplyAutoScaleOverride. The entry's
 * command flips IsAutoScaleOverrideApplied, and subclasses extend that toggle to re-scale their
 * chart.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView;

public abstract class ResultViewItemDataSourcedChartViewModelBase : ResultViewItemDataSourcedResultViewModelBase
{
    public const string AutoScaleOverrideCommandId = "AutoScaleOverride";

    protected override void ContextCommandsOnBeforeOpen()
    {
        base.ContextCommandsOnBeforeOpen();

        if (CanApplyAutoScaleOverride)
        {
            // The current override flag is passed along with the entry.
            ContextCommands.AddItem(new ContextCommandModel(
                "Auto scaling".ToLocalizableText(),
                new RelayCommand(ToggleAutoScaleOverride),
                AutoScaleOverrideCommandId, IsAutoScaleOverrideApplied, "AutoScaleIcon", false));
        }
    }

    /// <summary>
    /// False here, so the entry appears only in subclasses that override this.
    /// </summary>
    public virtual bool CanApplyAutoScaleOverride => false;

    public bool IsAutoScaleOverrideApplied
    {
        get;
        protected set;
    }

    protected virtual void ToggleAutoScaleOverride()
    {
        IsAutoScaleOverrideApplied = !IsAutoScaleOverrideApplied;
    }

    protected ResultViewItemDataSourcedChartViewModelBase(ResultViewItemViewModel item) : base(item)
    {
    }
}
