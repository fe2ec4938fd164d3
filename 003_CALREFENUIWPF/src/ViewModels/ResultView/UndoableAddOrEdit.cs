/*
 * Undo record for a view item that was added or that replaced earlier item settings. Undo removes
 * the new setting and restores the old ones, and redo does the reverse. Both directions update the
 * selection and notify every editor showing the model.
 */
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class UndoableAddOrEdit : UndoableEdit
    {
        public ViewItemSetting ItemSetting { get; }
        public IReadOnlyList<ViewItemSetting> OldSettings { get; }
        public UndoableAddOrEditType Type { get; }

        public UndoableAddOrEdit(UndoManagerViewModel undoManager, ViewSetting model, ViewItemSetting itemSetting, List<ViewItemSetting> oldSettings, UndoableAddOrEditType addOrEditType)
            : base(undoManager, model)
        {
            ItemSetting = itemSetting;
            OldSettings = oldSettings;
            Type = addOrEditType;
            // The hint key embeds the type name, so Edit gives "ResultViewEditorUndoableEditHint".
            Hint = ("ResultViewEditorUndoable" + addOrEditType + "Hint").ToLocalizableText();
        }

        public override void Undo()
        {
            ClearSelection();
            Model.ViewItemSettings.Remove(ItemSetting);
            AddItemSettings(OldSettings);
            // The restored setting is reselected only when a single old setting came back from an
            // Edit or ChangeViewItemType.
            if (OldSettings.Count == 1)
            {
                if (Type == UndoableAddOrEditType.Edit || Type == UndoableAddOrEditType.ChangeViewItemType)
                {
                    SelectItem(OldSettings[0]);
                }
            }
            InvokeConfigurationModified();

        }

        public override void Redo()
        {
            foreach (ViewItemSetting oldSetting in OldSettings)
                Model.ViewItemSettings.Remove(oldSetting);

            AddItemSetting(ItemSetting);
            SelectItem(ItemSetting);
            InvokeConfigurationModified();
        }
    }
}
