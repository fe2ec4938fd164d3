/*
 * Dialog for choosing the result grid's column and row counts, seeded from the editor. OK records
 * an UndoableResizeGrid in the editor's undo manager, and Cancel has no handler.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common.UI;

namespace CALREFEN.UI.WPF.ViewModels.ResultView;

using Math = System.Math;

public class ResizeGridDialogViewModel : MessageDialogViewModel
{
    private int _columns;

    public int Columns
    {
        get => _columns;
        set
        {
            // Clamped to 1..12: 0 becomes 1 and 20 becomes 12; Rows uses the same rule.
            var v = Math.Max(1, Math.Min(12, value));
            if (v == _columns)
                return;
            _columns = v;
            OnPropertyChanged(nameof(Columns));
        }
    }

    private int _rows;

    public int Rows
    {
        get => _rows;
        set
        {
            var v = Math.Max(1, Math.Min(12, value));
            if (v == _rows)
                return;
            _rows = v;
            OnPropertyChanged(nameof(Rows));
        }
    }

    private readonly ResultViewEditorViewModel _editor;

    public ResizeGridDialogViewModel(ResultViewEditorViewModel editor)
    {
        _editor = editor;
        Caption = "ResizeGridDialogCaption".ToLocalizableText();
        Message = "ResizeGridDialogMessage".ToLocalizableText();
        Symbol = "ResizeGridIcon";
        Style = MessageDialogStyle.Custom;
        Buttons.Add(new MessageDialogButtonViewModel("OK".Localize(), OnOk, true, false, true) { Dialog = this });
        Buttons.Add(new MessageDialogButtonViewModel("Cancel".Localize(), false, true) { Dialog = this });
        // Assigned to the fields directly, bypassing the clamp and the change notification.
        _columns = _editor.Columns;
        _rows = _editor.Rows;
    }

    private void OnOk()
    {
        // Nothing is recorded when both counts match the editor's, so an unchanged OK adds no undo
        // step.
        if (_editor.Columns != Columns || _editor.Rows != Rows)
        {
            var undoable = new UndoableResizeGrid(_editor.UndoManager, _editor.Model, Columns, Rows);
            _editor.UndoManager.Add(undoable);
        }
    }
}
