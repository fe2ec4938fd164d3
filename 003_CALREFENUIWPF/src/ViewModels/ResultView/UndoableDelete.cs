/*
 * Undo record for deleting view items. Undo re-adds the settings and selects the item when exactly
 * one was deleted, and redo removes them and clears the selection. Both directions then notify
 * every editor showing the model.
 */
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class UndoableDelete : UndoableEdit
    {
        public IReadOnlyList<ViewItemSetting> ItemSettings { get; }

        public UndoableDelete(UndoManagerViewModel undoManager, ViewSetting model, List<ViewItemSetting> itemSettings)
            : base(undoManager, model)
        {
            ItemSettings = itemSettings;
            Hint = "ResultViewEditorUndoableDeleteHint".ToLocalizableText();
        }


        public override void Undo()
        {
            ClearSelection();

            // AddItemSettings skips settings already in the model, so undoing twice does not
            // duplicate them.
            AddItemSettings(ItemSettings);

            if (ItemSettings.Count == 1)
            {
                SelectItem(ItemSettings[0]);
            }

            InvokeConfigurationModified();
        }

        public override void Redo()
        {
            foreach (ViewItemSetting setting in ItemSettings)
                Model.ViewItemSettings.Remove(setting);

            ClearSelection();
            InvokeConfigurationModified();
        }
    }
}
