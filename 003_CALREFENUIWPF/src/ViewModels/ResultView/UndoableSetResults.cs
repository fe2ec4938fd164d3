using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// Edit that changes the selected results of a view item in one or more result views.
    /// </summary>
    public class UndoableSetResults : UndoableEdit
    {
        readonly ViewItemSetting _itemSetting;
        readonly List<ResultDescription> _results;
        readonly bool _isDynamicResultSelectionEnabled;
        readonly List<ResultDescription> _oldResults;
        readonly bool _oldIsDynamicResultSelectionEnabled;

        /// <summary>
        /// Constructor of <see cref="UndoableSetResults"/>.
        /// </summary>
        public UndoableSetResults(UndoManagerViewModel undoManager, ViewSetting model, ViewItemSetting itemSetting,
            List<ResultDescription> oldResults, bool oldIsDynamicResultSelectionEnabled) : base(undoManager, model)
        {
            _itemSetting = itemSetting;
            // The current results are read from the item setting when the edit is built, so the
            // setting must already hold the new selection by then.
            _results = itemSetting.GetResultOrResults();
            _isDynamicResultSelectionEnabled = itemSetting.IsDynamicResultSelectionEnabled;
            _oldResults = oldResults;
            _oldIsDynamicResultSelectionEnabled = oldIsDynamicResultSelectionEnabled;
            Hint = "ResultViewEditorUndoableSetResultsHint".ToLocalizableText();
        }

        /// <summary>
        /// Restores the UI state to what it was before this <see cref="UndoableSetResults"/> was created.
        /// </summary>
        public override void Undo()
        {
            SetResults(_oldResults, _oldIsDynamicResultSelectionEnabled);
        }

        /// <summary>
        /// Restores the UI state to what it was after this <see cref="UndoableSetResults"/> was created.
        /// </summary>
        public override void Redo()
        {
            SetResults(_results, _isDynamicResultSelectionEnabled);
        }

        private void SetResults(List<ResultDescription> results, bool isDynamicResultSelectionEnabled)
        {
            // The shared item setting is written once, before the editors are refreshed from it,
            // so every editor reads the same state.
            _itemSetting.SetResultOrResults(results);
            _itemSetting.IsDynamicResultSelectionEnabled = isDynamicResultSelectionEnabled;
            // An editor may not show this item, so null items are skipped instead of failing.
            foreach (var item in UndoManager.EditorsProvider.GetResultViewEditorsByModel(Model)
                .Select(x => x.View.GetItemForModel(_itemSetting)).Where(x => x != null))
            {
                ((ResultViewItemResultViewModelBase)item.Content).Update(_itemSetting);
                item.Select();
                // The editor is reached through the item's view, so each editor is notified once
                // for each matching item.
                item.View.Editor.InvokeConfigurationModified();
            }
        }
    }
}
