/*
 * Base for undo records on one view setting model. Subclasses change Model.ViewItemSettings and
 * then call the helpers, which act on every editor the undo manager's provider returns for the
 * same model. Adding a setting also triggers result assignment on each editor's matching item.
 * Selection changes apply in each editor, and InvokeConfigurationModified tells all of them about
 * the change.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public abstract class UndoableEdit
    {
        public UndoManagerViewModel UndoManager { get; }

        public ViewSetting Model { get; }
        public LazyLocalizationString Hint { get; protected set; }

        /// <summary>
        /// Returns false by default, so an edit never merges with a following one unless a subclass
        /// overrides this.
        /// </summary>
        public virtual bool TryAbsorb(UndoableEdit edit) { return false; }
        
        protected UndoableEdit(UndoManagerViewModel undoManager, ViewSetting model)
        {
            Model = model;
            UndoManager = undoManager;
        }


        public abstract void Undo();
        public abstract void Redo();

        protected void AddItemSetting(ViewItemSetting itemSetting)
        {
            AddItemSettings(new[] { itemSetting });
        }

        /// <summary>
        /// Settings already in the model are skipped, so re-adding one adds nothing. Editors are
        /// fetched once, and each added setting that has an item in an editor gets
        /// InvokeAssignResultExecuted through that item's editor.
        /// </summary>
        protected void AddItemSettings(IEnumerable<ViewItemSetting> itemSettings)
        {
            List<ResultViewEditorViewModel> editors = UndoManager.EditorsProvider.GetResultViewEditorsByModel(Model);

            foreach (ViewItemSetting itemSetting in itemSettings.Where(x=>!Model.ViewItemSettings.Contains(x)))
            {
                Model.ViewItemSettings.Add(itemSetting);

                foreach (ResultViewItemViewModel item in editors.Select(x => x.View.GetItemForModel(itemSetting)).Where(x=>x!=null))
                {
                    item.View.Editor.InvokeAssignResultExecuted(item);
                }
            }
        }

        protected void ClearSelection()
        {
            foreach (ResultViewEditorViewModel editor in UndoManager.EditorsProvider.GetResultViewEditorsByModel(Model))
                editor.View.ClearSelection();
        }

        protected void SelectItem(ViewItemSetting itemSetting)
        {
            foreach (ResultViewItemViewModel item in UndoManager.EditorsProvider.GetResultViewEditorsByModel(Model)
                .Select(x => x.View.GetItemForModel(itemSetting)).Where(x=>x!=null))
            {
                item.Select();
            }
        }

        protected void InvokeConfigurationModified()
        {
            foreach (ResultViewEditorViewModel editor in UndoManager.EditorsProvider.GetResultViewEditorsByModel(Model))
                editor.InvokeConfigurationModified();
        }
    }
}
