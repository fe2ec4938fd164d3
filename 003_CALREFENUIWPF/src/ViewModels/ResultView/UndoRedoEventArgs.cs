using System;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// EventArgs for an action done or undone by any <see cref="UndoManagerViewModel"/>.
    /// </summary>
    public class UndoRedoEventArgs : EventArgs
    {
        /// <summary>
        /// ViewModel of affected UndoableEdit.
        /// </summary>
        public UndoableEdit Edit { get; }

        /// <summary>
        /// Property whether action was done.
        /// </summary>
        public bool Done => !Undone;

        /// <summary>
        /// Property whether action was undone.
        /// </summary>
        public bool Undone { get; }

        /// <summary>
        /// Constructor of UndoRedoEventArgs.
        /// </summary>
        public UndoRedoEventArgs(UndoableEdit edit, bool undone)
        {
            // Undone is true for an undo. Both a redo and a freshly added edit pass false, so they
            // count as done.
            Edit = edit;
            Undone = undone;
        }
    }
}
