using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// ViewModel for a UndoManager that handles any edits of view items and configuration changes of one or more shared editors, e.g. in the main app window
    /// and another opened in the history window.
    /// </summary>
    public class UndoManagerViewModel : ViewModelBase
    {
        /// <summary>
        /// The edits at indexes 0 to _current can be undone, and the edits after _current can be
        /// redone. -1 means there is nothing to undo.
        /// </summary>
        List<UndoableEdit> _edits = new List<UndoableEdit>();
        int _current = -1;
        LazyLocalizationString _undoHint;
        LazyLocalizationString _redoHint;

        /// <summary>
        /// Constructor of <see cref="UndoManagerViewModel"/>.
        /// </summary>
        public UndoManagerViewModel(IResultViewEditorsByModelProvider resultViewEditorsByModelProvider)
        {
            EditorsProvider = resultViewEditorsByModelProvider;
            UndoCommand = new RelayCommand(Undo, CanUndo);
            RedoCommand = new RelayCommand(Redo, CanRedo);
        }

        /// <summary>
        /// <see cref="IResultViewEditorsByModelProvider"/> that is used in edits created from this manager.
        /// </summary>
        public IResultViewEditorsByModelProvider EditorsProvider { get; }

        /// <summary>
        /// Hint of next undoable edit which is displayed as a tooltip.
        /// </summary>
        public LazyLocalizationString UndoHint
        {
            get { return _undoHint; }
            set
            {
                if (value == _undoHint)
                    return;
                _undoHint = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hint of next redoable edit which is displayed as a tooltip.
        /// </summary>
        public LazyLocalizationString RedoHint
        {
            get { return _redoHint; }
            set
            {
                if (value == _redoHint)
                    return;
                _redoHint = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Command to undo an edit.
        /// </summary>
        public RelayCommand UndoCommand { get; }

        private void Undo()
        {
            // Undo is only called through UndoCommand, so CanUndo guarantees that _current is at
            // least 0.
            var edit = _edits[_current];
            _edits[_current].Undo();
            _current--;
            Update();
            NotifyEditUndoneOrRedone(new UndoRedoEventArgs(edit, true));
        }

        private bool CanUndo()
        {
            return _current >= 0;
        }

        /// <summary>
        /// Command to redo an edit.
        /// </summary>
        public RelayCommand RedoCommand { get; }

        private void Redo()
        {
            // CanRedo guarantees that an edit exists at _current + 1.
            var edit = _edits[_current + 1];
            edit.Redo();
            _current++;
            Update();
            NotifyEditUndoneOrRedone(new UndoRedoEventArgs(edit, false));
        }

        private bool CanRedo()
        {
            return _current < _edits.Count - 1;
        }

        /// <summary>
        /// Adds an <paramref name="edit"/> to the UndoManager.
        /// </summary>
        public void Add(UndoableEdit edit)
        {
            // A new edit discards the redo tail. For example, with 5 edits and _current at 2, the
            // edits at indexes 4 and 3 are removed.
            for (int i = _edits.Count - 1; i > _current; i--)
                _edits.RemoveAt(i);
            // The edit is applied before it is stored, so callers build it without applying the
            // change themselves.
            edit.Redo();
            // When the history is not empty, _current is at least 0 here, because the redo tail
            // was just trimmed. A merged edit leaves _current unchanged.
            if (!_edits.Any() || !_edits[_current].TryAbsorb(edit))
            {
                _edits.Add(edit);
                _current++;
            }
            // The history is capped by dropping the oldest 100 edits once it exceeds 1100. For
            // example, 1101 edits become 1001, and _current moves down by 100.
            if (_edits.Count > 1100)
            {
                _edits.RemoveRange(0, 100);
                _current -= 100;
            }
            Update();
            // Editors are notified even when the edit was merged into the previous one.
            NotifyEditUndoneOrRedone(new UndoRedoEventArgs(edit, false));
        }

        /// <summary>
        /// Clears all edits in the UndoManager.
        /// </summary>
        public void Clear()
        {
            // The list is replaced rather than emptied, and CanUndo and CanRedo both become false.
            _edits = new List<UndoableEdit>();
            _current = -1;
            Update();
        }

        private void Update()
        {
            UndoHint = CanUndo() ? new LocalizableText("Undo {0}", _edits[_current].Hint) : null;
            RedoHint = CanRedo() ? new LocalizableText("Redo {0}", _edits[_current + 1].Hint) : null;
            // Refreshing the commands re-evaluates CanUndo and CanRedo so bound buttons enable or
            // disable.
            UpdateCommands(UndoCommand, RedoCommand);
        }

        private void NotifyEditUndoneOrRedone(UndoRedoEventArgs e)
        {
            // Only the editors of the edit's own model are notified.
            foreach (var editor in EditorsProvider.GetResultViewEditorsByModel(e.Edit.Model))
            {
                editor.OnUndoManagerEditUndoneOrRedone(e);
            }
        }
    }
}
