/*
 * Adds an optional "Auto scaling" toggle to a chart result item's context menu. Subclasses enable
 * it by overriding CanApplyAutoScaleOverride.
 */
using CALREFEN.Babel;
using CALREFEN.Toolkit.Model;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public abstract class ResultViewItemChartViewModelBase : ResultViewItemResultViewModelBase
    {
        public const string AutoScaleOverrideCommandId = "AutoScaleOverride";

        /// <summary>
        /// The entry is added after the base entries each time the menu is about to open, with its
        /// checked state taken from IsAutoScaleOverrideApplied at that moment.
        /// </summary>
        protected override void ContextCommandsOnBeforeOpen()
        {
            base.ContextCommandsOnBeforeOpen();

            if (CanApplyAutoScaleOverride)
                ContextCommands.AddItem(new ContextCommandModel("Auto scaling".ToLocalizableText(), new RelayCommand(ToggleAutoScaleOverride), AutoScaleOverrideCommandId, IsAutoScaleOverrideApplied, "AutoScaleIcon"));
        }

        public virtual bool CanApplyAutoScaleOverride => false;

        public bool IsAutoScaleOverrideApplied { get; protected set; }

        /// <summary>
        /// Only flips the flag; overrides can extend this to apply the scaling.
        /// </summary>
        protected virtual void ToggleAutoScaleOverride()
        {
            IsAutoScaleOverrideApplied = !IsAutoScaleOverrideApplied;
        }

        protected ResultViewItemChartViewModelBase(ResultViewItemViewModel item, ResultGraph resultGraph) : base(item)
        {
        }
    }
}
