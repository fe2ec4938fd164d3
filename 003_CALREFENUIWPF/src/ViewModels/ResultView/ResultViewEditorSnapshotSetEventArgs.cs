/*
 * Event data carrying a result view's id and the snapshot set for it, both fixed at construction.
 */
using CALREFEN.Toolkit.Product;
using System;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ResultViewEditorSnapshotSetEventArgs : EventArgs
    {
        public Guid ViewId { get; private set; }
        public Snapshot Snapshot { get; private set; }

        public ResultViewEditorSnapshotSetEventArgs(Guid viewId, Snapshot snapshot)
        {
            ViewId = viewId;
            Snapshot = snapshot;
        }
    }
}
