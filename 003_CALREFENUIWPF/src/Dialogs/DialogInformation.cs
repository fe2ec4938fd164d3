/*
 * Holds a message dialog's view model together with its priority, behavior and creation time.
 * Instances are ordered so that a higher priority value comes first and, within the same priority,
 * newer dialogs come first.
 */
using System;
using CALREFEN.Common.Utility;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.Dialogs {
    internal class DialogInformation: IComparable<DialogInformation> {
        internal DialogBehavior Behavior { get; }
        internal DialogPriority Priority { get; }
        DateTime CreationTime { get; }
        internal MessageDialogViewModel ViewModel { get; }

        internal DialogInformation(MessageDialogViewModel viewModel, DialogPriority priority, DialogBehavior behavior) {
            CreationTime = CalrefenDateTime.UtcNow;
            ViewModel = viewModel;
            Priority = priority;
            Behavior = behavior;
        }

        public int CompareTo(DialogInformation other) {
            if (Priority < other.Priority) { return 1; }
            if (Priority > other.Priority) { return -1; }

            // Example: with equal priorities and this one created later, the comparison gives 1,
            // which is negated to -1, so this dialog sorts ahead.
            return CreationTime.CompareTo(other.CreationTime) * -1;
        }
    }
}
