/*
 * Undo record for cutting view items. Undo puts the settings back into the model and reselects a
 * lone item, and redo takes them away again.
 */
using System.Collections.Generic;
using CALREFEN.Babel;

using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class UndoableCut : UndoableEdit
    {
        /// <summary>
        /// Non-null only until the first Redo; together with _items it marks that the clipboard has
        /// not yet been filled.
        /// </summary>
        private object _view;
        private List<ResultViewItemViewModel> _items;

        public IReadOnlyList<ViewItemSetting> ItemSettings { get; }
        public UndoableCut(UndoManagerViewModel undoManager, ViewSetting model, List<ViewItemSetting> itemSettings, object view, List<ResultViewItemViewModel> items)
            : base(undoManager, model)
        {
            ItemSettings = itemSettings;
            _view = view;
            _items = items;
            Hint = "ResultViewEditorUndoableCutHint".ToLocalizableText();
        }

        public override void Undo()
        {
            ClearSelection();

            AddItemSettings(ItemSettings);

            if (ItemSettings.Count == 1)
            {
                SelectItem(ItemSettings[0]);
            }
            InvokeConfigurationModified();
        }

        public override void Redo()
        {
            // The first Redo, while the view is still held, only adds one clipboard entry per item
            // and then drops the view and the items. Every later Redo removes the settings from
            // the model directly instead of adding clipboard entries again.
            if (_view == null)
            {
                foreach (ViewItemSetting setting in ItemSettings)
                    Model.ViewItemSettings.Remove(setting);
            }
            else
            {
                foreach (ResultViewItemViewModel item in _items)
                {
                    ResultViewEditorViewModel.ItemClipboard.Items.Add(new ResultViewEditorClipboardItemViewModel(item, _view, true));
                }

                _items = null;
                _view = null;
            }

            ClearSelection();
            InvokeConfigurationModified();

        }
    }
}
