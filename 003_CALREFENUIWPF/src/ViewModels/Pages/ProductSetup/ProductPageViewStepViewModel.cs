/*
 * Drives the product-setup step that edits result views. It keeps a list of views over the
 * product's view settings and, as the selection changes, swaps in that view's editor, or the
 * template selector when the add entry is chosen. It collects model-check results from every
 * editor and rewrites result descriptions from the outputs cache. Undo and redo events from the
 * shown editor become add, remove or property-change log entries on the product definition. Change
 * paths are built from the step header, the view name and a grid-position item name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Platform;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.Localization;
using CALREFEN.UI.WPF.Resources;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep;
using CALREFEN.UI.WPF.ViewModels.ResultView;
using CALREFEN.UI.WPF.Views.ResultView;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup
{
    public class ProductPageViewStepViewModel : ProductPageStepViewModelBase, IResultViewEditorsByModelProvider
    {
        /// <summary>
        /// Editor of the currently selected view; replaced only in ViewsSelectedItemChanged.
        /// </summary>
        private ResultViewEditorViewModel _resultViewEditor;
        /// <summary>
        /// Exposed selector; it holds _viewTemplateSelectorInstance while the add entry is
        /// selected, and null otherwise.
        /// </summary>
        private ViewTemplateSelectorViewModel _viewTemplateSelector;
        internal ViewTemplateSelectorViewModel _viewTemplateSelectorInstance;

        /// <summary>
        /// Assigned to the DataSource of the shown editor's view and cleared from it again when
        /// another editor takes its place.
        /// </summary>
        public object PreviewDataSource { get; private set; }

        public ProductPageViewStepViewModel(CALREFEN.Toolkit.Configuration.IConfigurationProvider configurationProvider,
            IProductDefinition productDefinition, AvailableOutputsCache outputsCache, object previewDataSource, MessageDialogHostViewModel dialogHost)
            : base(configurationProvider, productDefinition, outputsCache, dialogHost)
        {
            PreviewDataSource = previewDataSource;
            HeaderKey = "Product_View_StepLabel";
            // The lambda reads Views.Model only when called, because Views is not assigned until
            // after this line. AddViewCore runs when a template is picked.
            _viewTemplateSelectorInstance = new ViewTemplateSelectorViewModel(ConfigurationProvider, false, DialogHost, AddViewCore, () => Views.Model);
            UndoManagerProvider = new UndoManagerProvider(this);

            // Views list
            Views = new(this) { Model = productDefinition.Current.ViewSetting.ViewSettings, DialogHost = dialogHost };
            // The handler is attached before the first selection is set, so if that assignment
            // raises the event, the initial editor gets wired up. With no views, the add entry is
            // selected instead.
            Views.SelectedRegularOrCommandItemChanged += ViewsSelectedItemChanged;
            Views.SelectedRegularOrCommandItem = Views.Items.FirstOrDefault() ?? (ViewModelBase)Views.AddItemModel;
        }

        public UndoManagerProvider UndoManagerProvider { get; private set; }
        public ViewListViewModel Views { get; private set; }

        public ResultViewEditorViewModel ResultViewEditor
        {
            get { return _resultViewEditor; }
            private set { if (value == _resultViewEditor) return; _resultViewEditor = value; OnPropertyChanged(nameof(ResultViewEditor)); }
        }

        public ViewTemplateSelectorViewModel ViewTemplateSelector
        {
            get { return _viewTemplateSelector; }
            private set { if (value == _viewTemplateSelector) return; _viewTemplateSelector = value; OnPropertyChanged(nameof(ViewTemplateSelector)); }
        }

        /// <summary>
        /// Gathers check results from every view editor, flags each list item with errors or
        /// warnings, and splits the results into Warnings and Errors. Editors whose view is not
        /// built yet bump Version and are skipped in this pass. If Items is null, the earlier
        /// Warnings and Errors stay as they were.
        /// </summary>
        public override void PerformModelCheck()
        {
            UIObservableCollection<ViewListItemViewModel> items = Views.Items;
            if (items == null)
                return;

            List<CALREFEN.Common.Data.ModelCheckResult> allResults = new();
            foreach (ViewListItemViewModel viewListItem in items)
            {
                ResultViewEditorViewModel editor = viewListItem.Editor;
                ObservingUIObservableCollection<ResultViewItemViewModel> editorItems = editor?.View?.NonEmptyItems;
                if (editorItems == null)
                {
                    // The view is still null. increment version to notify error pane, that model check must be repeated later
                    Version++;
                    continue;
                }

                // Only editor items with a non-null check result contribute; each contributes the
                // result's Model.
                List<CALREFEN.Common.Data.ModelCheckResult> editorResults = editorItems.Select(x => x.EditorModelCheckResult).Where(x => x != null).Select(x => x.Model).ToList();
                viewListItem.HasErrors = editorResults.Any(x => x.Type == CALREFEN.Common.Data.ModelCheckResultType.Error);
                viewListItem.HasWarnings = editorResults.Any(x => x.Type == CALREFEN.Common.Data.ModelCheckResultType.Warning);

                allResults.AddRange(editorResults);
            }

            CALREFEN.Common.Data.ModelCheckResult[] warnings = allResults.Where(x => x.Type == CALREFEN.Common.Data.ModelCheckResultType.Warning).ToArray();
            // Empty sets become null rather than empty arrays. For example, 2 warnings and 0
            // errors give a 2-element Warnings and a null Errors.
            Warnings = warnings.Length == 0 ? null : warnings;
            CALREFEN.Common.Data.ModelCheckResult[] errors = allResults.Where(x => x.Type == CALREFEN.Common.Data.ModelCheckResultType.Error).ToArray();
            Errors = errors.Length == 0 ? null : errors;
        }

        /// <summary>
        /// Looks for the editor item whose check result model is this exact instance. The first
        /// match selects its view, selects the item and activates the result. If nothing matches,
        /// nothing changes.
        /// </summary>
        public override void GoToModelCheckResult(CALREFEN.Common.Data.ModelCheckResult checkResult)
        {
            foreach (ViewListItemViewModel item in Views.Items)
            {
                foreach (ResultViewItemViewModel editorItem in item.Editor?.View?.NonEmptyItems ?? Enumerable.Empty<ResultViewItemViewModel>())
                {
                    if (editorItem.EditorModelCheckResult != null && ReferenceEquals(editorItem.EditorModelCheckResult.Model, checkResult))
                    {
                        Views.SelectedItem = item;
                        editorItem.Select();
                        editorItem.EditorModelCheckResult.Activate();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// For every item setting in every view, replaces each result description whose ResultID is
        /// in the outputs cache with the Clone() of the cached output. IDs absent from the cache
        /// keep their old description. Views are then updated, the editor is rebound and Version is
        /// bumped.
        /// </summary>
        public override void OnAvailableResultsChanged()
        {
            foreach (ViewSetting viewSetting in Views.Model)
            {
                foreach (ViewItemSetting viewItemSetting in viewSetting.ViewItemSettings)
                {
                    List<CALREFEN.Math.Calculation.ResultDescription> resultDescriptions = viewItemSetting.GetResultOrResults();

                    for (int i = 0; i < resultDescriptions.Count; i++)
                        if (OutputsCache.AvailableOutputsMap.ContainsKey(resultDescriptions[i].ResultID))
                            resultDescriptions[i] = OutputsCache.AvailableOutputsMap[resultDescriptions[i].ResultID].Output.Clone();

                    viewItemSetting.SetResultOrResults(resultDescriptions);
                }
            }

            Views.Update();
            // Re-running the selection handler with null arguments detaches the previous editor
            // and attaches whatever editor the selected item has after Update.
            ViewsSelectedItemChanged(null, null);
            Version++;
        }

        public override void OnEvaluationDescriptionsChanged()
        {
            // Only the shown editor's view is asked to reload.
            ResultViewEditor?.View?.InvokeViewsEvent(this, this, ResultViewsEventType.Reload, null);
        }

        /// <summary>
        /// The old editor is detached first: its DataSource is cleared and the undo handler
        /// removed. This way only the shown editor holds preview data, and each edit is logged
        /// once. Reselecting the same editor detaches and reattaches it, so it keeps a single
        /// subscription.
        /// </summary>
        private void ViewsSelectedItemChanged(object sender, EventArgs e)
        {
            if (ResultViewEditor != null)
            {
                ResultViewEditor.View.DataSource = null;
                ResultViewEditor.EditUndoneOrRedone -= ResultViewEditorEditUndoneOrRedone;
            }

            ResultViewEditor = Views.SelectedItem?.Editor;
            ViewTemplateSelector = Views.AddItemModel.IsSelected ? _viewTemplateSelectorInstance : null;

            if (ResultViewEditor != null)
            {
                ResultViewEditor.EditUndoneOrRedone += ResultViewEditorEditUndoneOrRedone;
                ResultViewEditor.View.DataSource = PreviewDataSource;
            }
        }

        /// <summary>
        /// Marks the step modified, then logs the edit. e.Done is true when an edit is done or
        /// redone and false when it is undone, so each branch logs the reverse of the other. Edit
        /// types not handled here throw NotSupportedException.
        /// </summary>
        private void ResultViewEditorEditUndoneOrRedone(object sender, UndoRedoEventArgs e)
        {
            SetIsModified();

            switch (e.Edit)
            {
                case UndoableAddOrEdit edit:

                    switch (edit.Type)
                    {
                        case UndoableAddOrEditType.Add:
                        case UndoableAddOrEditType.Replace:

                            // When done, the replaced old settings are logged as removed before
                            // the new item is logged as added. Undo reverses that order. Index -1
                            // is passed for item adds.
                            if (e.Done)
                            {
                                foreach (ViewItemSetting oldSetting in edit.OldSettings)
                                    ProductDefinition.LogRemoveItem(GetChangePath(edit.Model, oldSetting));
                                ProductDefinition.LogAddItem(GetChangePath(edit.Model, edit.ItemSetting), GetItemTypeName(edit.ItemSetting), -1);
                            }
                            else
                            {
                                ProductDefinition.LogRemoveItem(GetChangePath(edit.Model, edit.ItemSetting));
                                foreach (ViewItemSetting oldSetting in edit.OldSettings)
                                    ProductDefinition.LogAddItem(GetChangePath(edit.Model, oldSetting), GetItemTypeName(oldSetting), -1);
                            }
                            break;

                        case UndoableAddOrEditType.Edit:

                            if (e.Done)
                                ProductDefinition.LogSimplePropertyChange(GetChangePath(edit.Model, edit.ItemSetting), GetItemName(edit.ItemSetting));
                            else
                                ProductDefinition.LogSimplePropertyChange(GetChangePath(edit.Model, edit.OldSettings[0]), GetItemName(edit.OldSettings[0]));
                            break;

                        default:
                            throw new NotSupportedException($"Unsupported add or edit type {edit.Type}");
                    }

                    break;

                case UndoableCut edit:

                    if (e.Done)
                    {
                        foreach (ViewItemSetting itemSetting in edit.ItemSettings)
                            ProductDefinition.LogRemoveItem(GetChangePath(edit.Model, itemSetting));
                    }
                    else
                    {
                        foreach (ViewItemSetting itemSetting in edit.ItemSettings)
                            ProductDefinition.LogAddItem(GetChangePath(edit.Model, itemSetting), GetItemTypeName(itemSetting), -1);
                    }

                    break;

                case UndoableDelete edit:

                    if (e.Done)
                    {
                        foreach (ViewItemSetting itemSetting in edit.ItemSettings)
                            ProductDefinition.LogRemoveItem(GetChangePath(edit.Model, itemSetting));
                    }
                    else
                    {
                        foreach (ViewItemSetting itemSetting in edit.ItemSettings)
                            ProductDefinition.LogAddItem(GetChangePath(edit.Model, itemSetting), GetItemTypeName(itemSetting), -1);
                    }

                    break;

                case UndoableMove edit:

                    if (e.Done)
                    {
                        // Each path names the item by where it sat before this step, and the value
                        // is its current name. A move into an empty cell uses OldItem1Rect. In a
                        // swap, each item's current rect is the other's previous one, so Item2 is
                        // named at rect1 and Item1 at rect2.
                        if (edit.Item2 == null)
                            ProductDefinition.LogSimplePropertyChange(GetChangePath(edit.Model).Concat(GetItemName(edit.Item1, edit.OldItem1Rect.GetValueOrDefault())).ToArray(), GetItemName(edit.Item1));
                        else
                        {
                            Int32Rect rect1 = new(edit.Item1.Column, edit.Item1.Row, edit.Item1.ColumnSpan, edit.Item1.RowSpan);
                            Int32Rect rect2 = new(edit.Item2.Column, edit.Item2.Row, edit.Item2.ColumnSpan, edit.Item2.RowSpan);
                            ProductDefinition.LogSimplePropertyChange(GetChangePath(edit.Model).Concat(GetItemName(edit.Item2, rect1)).ToArray(), GetItemName(edit.Item2));
                            ProductDefinition.LogSimplePropertyChange(GetChangePath(edit.Model).Concat(GetItemName(edit.Item1, rect2)).ToArray(), GetItemName(edit.Item1));
                        }
                    }
                    else
                    {
                        // Undo of a move into an empty cell names the item at Item1Rect, its
                        // position before the undo. An undone swap pairs the rects the same way,
                        // logging Item1 first.
                        if (edit.Item2 == null)
                            ProductDefinition.LogSimplePropertyChange(GetChangePath(edit.Model).Concat(GetItemName(edit.Item1, edit.Item1Rect.GetValueOrDefault())).ToArray(), GetItemName(edit.Item1));
                        else
                        {
                            Int32Rect rect1 = new(edit.Item1.Column, edit.Item1.Row, edit.Item1.ColumnSpan, edit.Item1.RowSpan);
                            Int32Rect rect2 = new(edit.Item2.Column, edit.Item2.Row, edit.Item2.ColumnSpan, edit.Item2.RowSpan);
                            ProductDefinition.LogSimplePropertyChange(GetChangePath(edit.Model).Concat(GetItemName(edit.Item1, rect2)).ToArray(), GetItemName(edit.Item1));
                            ProductDefinition.LogSimplePropertyChange(GetChangePath(edit.Model).Concat(GetItemName(edit.Item2, rect1)).ToArray(), GetItemName(edit.Item2));
                        }
                    }

                    break;

                case UndoableResize edit:

                    // Done uses OldRect and undone uses NewRect; both are the rect the item had
                    // before this step.
                    if (e.Done)
                        ProductDefinition.LogSimplePropertyChange(GetChangePath(edit.Model).Concat(GetItemName(edit.ItemSetting, edit.OldRect)).ToArray(), GetItemName(edit.ItemSetting));
                    else
                        ProductDefinition.LogSimplePropertyChange(GetChangePath(edit.Model).Concat(GetItemName(edit.ItemSetting, edit.NewRect)).ToArray(), GetItemName(edit.ItemSetting));

                    break;

                case UndoableResizeGrid edit:

                    // The same entry is written for do and undo, because it reads the model's
                    // current size. A 4 by 3 grid logs "4,3" in invariant format.
                    ProductDefinition.LogSimplePropertyChange(GetChangePath(edit.Model, "Size".ToLocalizableText()), FormattableString.Invariant($"{edit.Model.SizeX},{edit.Model.SizeY}"));
                    break;

                default:
                    throw new NotSupportedException($"Unsupported edit type {e.Edit}");
            }
        }

        /// <summary>
        /// Callback from the template selector. It appends the view and selects the last list item,
        /// expecting the new view to appear there. It then notifies listeners, refreshes move
        /// availability, marks the step modified and logs the add at the view's index.
        /// </summary>
        private void AddViewCore(ViewSetting view, string templateName)
        {
            Views.Model.Add(view);
            Views.SelectedItem = Views.Items.Last();
            Views.FireAvailableProductViewsChangedEvent();
            Views.UpdateCanMove();
            SetIsModified();

            ProductDefinition.LogAddItem(GetChangePath(view), templateName, Views.Model.IndexOf(view));
        }

        public List<ResultViewEditorViewModel> GetResultViewEditorsByModel(ViewSetting model)
        {
            // List items without an editor are skipped; more than one editor can match the same
            // model.
            return Views.Items.Select(x => x.Editor).Where(x => x != null && x.Model == model).ToList();
        }

        #region Locator

        /// <summary>
        /// Path segments are the localized step header, the view name, then any extra segments.
        /// </summary>
        internal string[] GetChangePath(ViewSetting view, params string[] additionalPath) => new[] { HeaderKey.ToLocalizableText(), view.Name }.Concat(additionalPath).ToArray();

        #region Display name

        /// <summary>
        /// Item names carry one-based start and inclusive end cells. For example, column 0, row 1,
        /// span 2 by 1 gives "[1,2 - 2,2]" after the type name.
        /// </summary>
        internal static string GetItemName(ViewItemSetting item) => (string)new LocalizableText(false, "{0} [{1},{2} - {3},{4}]", new object[] { GetItemTypeName(item), item.Column + 1, item.Row + 1, item.Column + item.ColumnSpan, item.Row + item.RowSpan });
        /// <summary>
        /// Same format, but the position comes from the given rect, so the item can be named at a
        /// former position.
        /// </summary>
        internal static string GetItemName(ViewItemSetting item, Int32Rect rect) => (string)new LocalizableText(false, "{0} [{1},{2} - {3},{4}]", new object[] { GetItemTypeName(item), rect.X + 1, rect.Y + 1, rect.X + rect.Width, rect.Y + rect.Height });
        internal static string GetItemTypeName(ViewItemSetting item) => item.ResultType.ToLocalizableText();

        #endregion

        /// <summary>
        /// Item path: the view path, the item's current grid name, then any extra segments.
        /// </summary>
        internal string[] GetChangePath(ViewSetting view, ViewItemSetting item, params string[] additionalPath) => GetChangePath(view).Concat(GetItemName(item)).Concat(additionalPath).ToArray();

        #endregion
    }
}
