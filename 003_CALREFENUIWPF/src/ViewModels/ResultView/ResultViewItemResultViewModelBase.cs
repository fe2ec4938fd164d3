using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;
using CALREFEN.Math.Calculation;
using CALREFEN.Platform.Windows.Toolkit.Product;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Behaviors;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.Extensions.Timer;
using CALREFEN.UI.WPF.Selectors;
using CALREFEN.UI.WPF.UAC;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// Encapsulates the Result using the viewmodel B pattern to combine the view and viewmodel into one type and remove the need for a prent view or viewmodel
    /// to manage result update.
    /// </summary>
    public abstract class ResultViewItemResultViewModelBase : ViewModelBase
    {
        public const string CopyToClipboardCommandId = "CopyToClipboard";
        public const string EditItemCommandId = "EditItem";
        public const string ProductViewOutputInvalidMessage = "Product_View_OutputInvalid";

        /// <summary>
        /// Starts as the shared empty list rather than null, so Any() and FirstOrDefault() work
        /// before any model is set. The shared instance must never be modified, because every item
        /// starts out referencing it.
        /// </summary>
        private List<ResultDescription> _effectiveResultDescriptions = EmptyResultDescriptions;
        private static readonly List<ResultDescription> EmptyResultDescriptions = new();

        private bool _isNewest = true;

        private ViewItemSetting _model;

        private ResultDescription _overrideResultDescription;
        private List<ResultDescription> _overrideResultDescriptions;

        #region live properties

        public abstract object Result { get; }

        public abstract Theme3Base Theme { get; }

        protected abstract bool SetValue(object value);

        public Guid InstanceId { get; }
        public ViewResult ViewResult { get; private set; }

        public virtual bool IsRefreshing { get; set; }

        #endregion live properties

        #region model properties

        public ViewItemSetting Model
        {
            get => _model;
            protected set
            {
                ViewItemSetting oldModel = _model;
                _model = value;
                OnModelChanged(oldModel, _model);
            }
        }

        public virtual string ThemeOverridesPropertyName => "ThemeOverrides";

        public bool IsDynamicResultSelectionEnabled => Model is
        {
            IsDynamicResultSelectionEnabled: true
        };

        /// <summary>
        /// Can be set for dynamic result selection to enforce the usage of a different <see cref="ResultDescription"/> than the one the view is statically, configured 
        /// in <see cref="ViewItemSetting.ResultDescription"/>. It allows e.g. to phrase graphs for the same view on different charts. Set to <code>null</code> to remove an override and use
        /// the default <see cref="ResultDescription"/> set in <see cref="ViewItemSetting"/>.
        /// </summary>
        protected ResultDescription OverrideResultDescription
        {
            get => _overrideResultDescription;
            set
            {
                _overrideResultDescription = value;

                UpdateEffectiveResultDescriptions();
            }
        }

        /// <summary>
        /// Result description of first override (<see cref="OverrideResultDescription"/>, <see cref="OverrideResultDescriptions"/>) or static (<see cref="Model"/>) result descriptions.
        /// In case the item has no override or static result descriptions, <code>null</code> is returned.
        /// </summary>
        public ResultDescription EffectiveResultDescription => EffectiveResultDescriptions.FirstOrDefault();

        /// <summary>
        /// See <see cref="OverrideResultDescription"/> and <see cref="ViewItemSetting.ResultDescriptions"/>. In case of single <see cref="ResultDescription"/> usage also provides a List in some cases to
        /// allow functionality that requires a list.
        /// </summary>
        protected List<ResultDescription> OverrideResultDescriptions
        {
            get => _overrideResultDescriptions;
            set
            {
                _overrideResultDescriptions = value;
                UpdateEffectiveResultDescriptions();
            }
        }

        /// <summary>
        /// See <see cref="ViewItemSetting.GetResultOrResults"/>
        /// </summary>
        public List<ResultDescription> EffectiveResultDescriptions
        {
            get => _effectiveResultDescriptions;
            set
            {
                // Reference equality or equal sequences suppress the change callback, so
                // reassigning the same descriptions never triggers a model check or a
                // re-registration. A null value is stored as is, and readers such as
                // OnModelChanged then throw on it.
                if (value == _effectiveResultDescriptions ||
                        (value != null && _effectiveResultDescriptions != null
                                       && value.SequenceEqual(_effectiveResultDescriptions)))
                {
                    return;
                }

                _effectiveResultDescriptions = value;
                // While no model is set the new list is stored silently; Update sets the model
                // first and then recomputes, so the callback fires only once a model exists.
                if (Model != null)
                {
                    OnEffectiveResultDescriptionsChanged();
                }
            }
        }

        /// <summary>
        /// Fired whenever <see cref="EffectiveResultDescriptions"/> has changed.
        /// </summary>
        protected virtual void OnEffectiveResultDescriptionsChanged()
        {
            ViewItemSettingBase itemSettings = Model?.Settings;
            if (itemSettings == null)
            {
                return;
            }

            PerformStaticModelCheck();
            // A new set of descriptions always counts as needing a result refresh, which marks the
            // item for re-registration.
            OnOptionChanged(itemSettings, ViewItemOptionOnChange.RequiresResultRefresh);
        }

        /// <summary>
        /// Updates <see cref="EffectiveResultDescriptions"/> incl. <see cref="EffectiveResultDescription"/>. Uses <see cref="Model"/> and dynamic override info (<see cref="OverrideResultDescription"/>, <see cref="OverrideResultDescriptions"/>).
        /// </summary>
        private void UpdateEffectiveResultDescriptions()
        {
            ViewItemSetting itemSetting = Model;
            // With dynamic selection on, the override list wins, then the single override wrapped
            // in a one-item list, else the model's own descriptions. Without dynamic selection the
            // overrides are ignored and the model decides.
            EffectiveResultDescriptions = IsDynamicResultSelectionEnabled ? OverrideResultDescriptions ?? (OverrideResultDescription == null ? itemSetting.GetResultOrResults() : new List<ResultDescription>() { OverrideResultDescription }) : itemSetting != null ? itemSetting.GetResultOrResults() : EmptyResultDescriptions;
        }

        /// <summary>
        /// Called whenever <see cref="Model"/> has changed to reflect the new status in the view and settings
        /// viewmodel.
        /// </summary>
        public virtual void Update(ViewItemSetting model)
        {
            Model = model;
            UpdateEffectiveResultDescriptions();

            if (Model?.Settings != null)
            {
                OnOptionChanged(Model.Settings, ViewItemOptionOnChange.RequiresResultRefresh);
            }
        }

        #endregion model properties

        #region result view properties

        public Guid ViewID { get; set; }
        public IGroupID ResultGroupID { get; set; }

        public bool IsNewest
        {
            get => _isNewest;
            set
            {
                if (value == _isNewest)
                {
                    return;
                }

                _isNewest = value;
                OnPropertyChanged(nameof(IsNewest));
            }
        }

        public bool NeedsRegister { get; set; }

        /// <summary>
        /// Called from <see cref="Model"/> if it has changed to allow the implementing view model
        /// to update.
        /// </summary>
        /// <param name="oldModel">The old model.</param>
        /// <param name="newModel">The new model.</param>
        protected virtual void OnModelChanged(ViewItemSetting oldModel, ViewItemSetting newModel)
        {
            // Runs from the Model setter, before Update recomputes the effective descriptions, so
            // this reads the descriptions derived from the previous model or overrides.
            NeedsRegister = EffectiveResultDescriptions.Any();
        }

        public ModelCheckResultViewModel PerformStaticModelCheck()
        {
            ResultGraph resultGraph = ResultGraph;
            if (resultGraph == null)
            {
                return null;
            }

            // Both results are cleared before the loop, so an item that was flagged earlier loses
            // its error once every description checks out.
            Item.ModelCheckResult = null;
            Item.EditorModelCheckResult = null;

            foreach (ResultDescription resultDescription in EffectiveResultDescriptions)
            {
                // The indexer result is tested with a pattern match, so a missing node may come
                // back as null and must not be dereferenced before the IsEnabled check.
                ResultGraphNode resultGraphNode = resultGraph[resultDescription.ResultID];

                //A missing or disabled result graph node means that the function was excluded from the calculation.
                if (resultGraphNode is not
                            {
                                IsEnabled: true
                            }
                    //An invalidity arises when the result description configures a different format of result output then the result function delivers.
                    || resultDescription.ResultType != resultGraphNode.Result.ResultType
                    //The views result tyoe needs to match the result description, otherwise its first result can't be supplied from the calculation.
                    || Model != null && !Model.ResultType.GetSupportedResultTypes().Contains(resultGraphNode.Result.ResultType))
                {
                    // Only the first failing description is reported; the loop stops there. A
                    // fresh Guid as Source makes each report distinct from earlier ones.
                    ModelCheckResultViewModel mcr =
                            new(
                                new ModelCheckResult()
                                {
                                    Message = ProductViewOutputInvalidMessage,
                                    Type = ModelCheckResultType.Error,
                                    Source = Guid.NewGuid()
                                            .ToString()
                                }, null);

                    Item.ModelCheckResult = mcr;
                    Item.EditorModelCheckResult = mcr;

                    return mcr;
                }
            }

            return null;
        }

        public virtual void RegisterView(IViewResultBuffer viewBuffer, Guid productID)
        {
            // A registration that is still live is released first, so the buffer never holds two
            // view results for this item.
            if (!ViewID.IsEmpty())
            {
                UnregisterView(viewBuffer);
            }

            ViewID = viewBuffer.RegisterViewResult(new ViewInfo(Model), productID);
            NeedsRegister = false;
        }

        public virtual void UnregisterView(IViewResultBuffer viewBuffer)
        {
            if (viewBuffer == null)
            {
                return;
            }

            viewBuffer.UnregisterViewResult(ViewID);
            ViewID = Guid.Empty;
            NeedsRegister = true;
        }

        public virtual void UpdateResult(IViewResultBuffer viewBuffer, Guid productId, bool hasNewLiveData)
        {
            if (!hasNewLiveData)
            {
                return;
            }

            // A re-register happens only for an item that is already registered and whose settings
            // have changed since; an item that was never registered just reads with its empty
            // ViewID.
            if (!ViewID.IsEmpty() && NeedsRegister)
            {
                UnregisterView(viewBuffer);
                RegisterView(viewBuffer, productId);
            }

            // A buffer result for another view is dropped in SetResult, but is still kept in
            // ViewResult.
            SetResult(viewBuffer.GetViewResult(ViewID));
        }

        public void SetResult(ViewResult viewResult)
        {
            // ViewResult is stored before the ID check, so it may refer to another view even
            // though the value is not applied.
            ViewResult = viewResult;
            if (viewResult == null)
            {
                SetValue(null);
                return;
            }

            if (viewResult.ViewID != ViewID)
            {
                return;
            }

            // The group ID follows only a value that the subclass accepted, so ResultGroupID
            // always belongs to the value on display.
            if (!SetValue(viewResult.Value))
            {
                return;
            }

            ResultGroupID = viewResult.GroupID;
        }

        public virtual void OnViewsEvent(object sender, ResultViewsEventArgs args)
        {
            ResultViewViewModel view = View;
            // Only graph changes from this item's own view trigger a recheck; events from other
            // views sharing the handler are ignored.
            if (args.Type == ResultViewsEventType.ResultGraphChanged && view == sender)
            {
                OnEffectiveResultDescriptionsChanged();
            }
        }

        public ResultViewEditorViewModel Editor => View?.Editor;
        public ResultViewViewModel View => Item.View;
        public ResultViewItemViewModel Item { get; internal set; }

        public ResultGraph ResultGraph => View?.GetResultGraph();

        public IViewItemTitleGenerator TitleGenerator => View?.TitleGenerator;

        #endregion result view properties

        public virtual bool CanCreateSnapshot()
        {
            return false;
        }

        public virtual void CreateSnapshot(SnapshotSupportViewModel snapshotSupport)
        {
        }

        public virtual bool CanSetSnapshot()
        {
            List<ResultDescription> resultDescriptions = this.EffectiveResultDescriptions;
            return resultDescriptions != null && resultDescriptions.Any();
        }

        public virtual void SetSnapshot(Snapshot snapshot)
        {
        }

        public virtual IEnumerable<Snapshot> GetCompatibleSnapshots(IEnumerable<Snapshot> snapshots)
        {
            yield break;
        }

        #region context commands

        public ContextCommandsPopupViewModel ContextCommands { get; protected set; }

        public bool ContextCommandsEnabled
        {
            get => ContextCommands is
            {
                IsEnabled: true
            };

            set
            {
                if (ContextCommands != null)
                {
                    ContextCommands.IsEnabled = value;
                }
            }
        }

        public virtual void CopyToClipboard()
        {
            CopyScreenshotToClipboard();
        }

        public virtual void EditItem()
        {
            // Edit mode is switched on and the item selected before EditResult runs, so the editor
            // opens on this item. The call assumes an editor exists; the context menu offers this
            // command only in that case.
            Editor.IsInEditMode = true;
            Item.Select();
            Editor.EditResult();
        }

        protected virtual void ContextCommandsOnBeforeOpen()
        {
            // The menu is rebuilt on every open, so permission and edit state are re-evaluated
            // each time.
            ContextCommands.Clear();
            ContextCommands.AddItem(
                            new ContextCommandModel("Copy to Clipboard".ToLocalizableText(),
                                                    new RelayCommand(CopyToClipboard),
                                                    CopyToClipboardCommandId, false, "CopyIcon", false));

            // Editing is offered only when the editor allows starting from the menu and is not
            // already editing. If the editor names a user action, the authenticated user must be
            // permitted to run it; with no user logged in the null result compares unequal to
            // true, so the entry is hidden.
            if (Editor != null && Editor.SupportsEditStartViaContextMenu && !Editor.IsInEditMode)
            {
                if (Editor.EditUserActionIdentifier == null
                    || UACRelayCommand.AuthenticatedUser?.CanExecute(Editor.EditUserActionIdentifier) == true)
                {
                    ContextCommands.AddItem(
                                    new ContextCommandModel("Edit...".ToLocalizableText(),
                                                            new RelayCommand(EditItem),
                                                            EditItemCommandId, false, "EditIcon", false));
                }
            }
        }

        #endregion context commands

        protected ResultViewItemResultViewModelBase(ResultViewItemViewModel item)
        {
            Item = item;
            InstanceId = Guid.NewGuid();

            // Context commands exist only in this UI mode; elsewhere ContextCommands stays null
            // and ContextCommandsEnabled reads false while ignoring writes.
            if (UserInterface.IsGarmerio)
            {
                ContextCommands = new ContextCommandsPopupViewModel(ContextCommandsOnBeforeOpen)
                {
                    IsEnabled = false
                };
            }
        }

        public void CreateScreenshot(Action<RenderTargetBitmap> onScreenshotted)
        {
            // Input priority lets pending layout and render work run first, so the capture shows
            // the current state.
            ThreadingOperations.BeginInvokeInAppThread(
                () =>
                {
                    FrameworkElement element = ViewLocator.FindView(this);
                    // The capture targets the first visual child of the nearest ContentPresenter
                    // above the view, so it covers the whole presented item rather than only the
                    // inner view. If no element is found, the callback is never invoked.
                    UIElement uiElement = element?.EnumerateAncestors()
                                    .OfType<ContentPresenter>().FirstOrDefault()?.EnumerateVisualChildren()
                            .FirstOrDefault();

                    if (uiElement != null)
                    {
                        //Screenshot creation seems to only work in UI thread, thus do the creation always in UI thread
                        RenderTargetBitmap bitmap = uiElement.RenderToBitmap();
                        // Freezing makes the bitmap usable from the worker thread that runs the
                        // callback.
                        bitmap.Freeze();

                        // The callback runs off the UI thread, so callers must marshal any UI or
                        // clipboard work back themselves, as CopyScreenshotToClipboard does.
                        Task.Factory.StartNew(() => { onScreenshotted(bitmap); });
                    }
                },
                DispatcherPriority.Input);
        }

        public void CopyScreenshotToDataObject(DataObject dataObject, Action<DataObject> afterAction)
        {
            CreateScreenshot(
                bitmap =>
                {
                    PngBitmapEncoder encoder = new();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));

                    dataObject.SetImage(bitmap);

                    MemoryStream memoryStream = new();
                    encoder.Save(memoryStream);
                    // The stream is handed over still open and positioned at its end after saving.
                    dataObject.SetData("PNG", memoryStream);

                    afterAction(dataObject);
                });
        }

        public void CopyScreenshotToClipboard()
        {
            CopyScreenshotToDataObject(new DataObject(), dataObject =>
            {
                ThreadingOperations.BeginInvokeInAppThread(() =>
                {
                    // The clipboard needs the UI thread; passing true keeps the data available
                    // after the application exits.
                    Clipboard.SetDataObject(dataObject, true);
                });
            });
        }

        /// <summary>
        /// Creates an up to date title from the title mode of <paramref name="title"/>. In auto mode the title is built
        /// from the single result titles computed by <see cref="TitleGenerator"/>.
        /// </summary>
        protected virtual LazyLocalizationString ComputeTitle(ChartTitle title)
        {
            if (Model == null || title == null)
            {
                return new LazyLocalizationString(null);
            }

            switch (title.ChartTitleMode)
            {
                case ChartTitleMode.None:
                    return new LazyLocalizationString(null);
                case ChartTitleMode.Custom:
                    return new LazyLocalizationString(title.CustomTitle);
                case ChartTitleMode.Auto:
                    // Descriptions for which no title can be made, or for which no generator is
                    // available, are skipped. For example, three descriptions with one null title
                    // give two titles joined as "A; B".
                    List<LazyLocalizationString> resultTitles = EffectiveResultDescriptions.Select(
                                                                    x =>
                                                                            TitleGenerator?.ComputeSingleResultTitle(
                                                                                    this, null, x))
                                                            .Where(x => x != null).ToList();

                    if (resultTitles.Count == 0)
                    {
                        return new LazyLocalizationString(null);
                    }

                    if (resultTitles.Count == 1)
                    {
                        // A single title is returned as is, so it keeps its lazy localization;
                        // joining several titles localizes them now.
                        return resultTitles[0];
                    }

                    return resultTitles.Select(x => (object)x.LocalizedValue).JoinToLocalizableText("; ");
                default:
                    // Listing the modes explicitly makes a newly added mode fail loudly instead of
                    // showing no title.
                    throw new NotSupportedException($"Unsupported ChartTitleMode '{title.ChartTitleMode}'.");
            }
        }

        #region display options

        public virtual IEnumerable<IProperty> GetOptions(bool withLiveOnly, bool withHistoryOnly)
        {
            ViewItemSettingBase settings = Model?.Settings;
            if (settings == null)
            {
                yield break;
            }

            foreach (var property in
                     settings.GetOptions(withLiveOnly, withHistoryOnly, "ViewItemOptionLabel_",
                                         "ViewItemOptionCategory_",
                                         "ViewItemOptionDescription_")
                             .Where(OptionsFilter))
            {
                UpdateOptionVisibility(settings, property);
                yield return property;
            }

            // Theme entries follow the settings options; Theme must not be null once settings
            // exist.
            List<ThemeEntry> themeEntries = Theme.Entries.ToList();
            foreach (ThemeEntry themeEntry in themeEntries)
            {
                if (!UpdateOrFilterThemeEntry(themeEntry, settings))
                {
                    continue;
                }

                UpdateOptionVisibility(settings, themeEntry);
                yield return themeEntry;
            }
        }

        /// <summary>
        /// Filter function for properties in <see cref="GetOptions(bool, bool)"/>. Returns <see langword="true"/>
        /// and includes the property if it matches the predicate.
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        protected virtual bool OptionsFilter(IProperty option)
        {
            return true;
        }

        public virtual ViewItemOptionOnChange SetOption(string propertyName, IProperty option,
                                                        IEnumerable<IProperty> allOptions = null)
        {
            ViewItemSettingBase settings = Model?.Settings;
            if (settings == null)
            {
                return ViewItemOptionOnChange.None;
            }

            ViewItemOptionOnChange onChange = ViewItemOptionOnChange.None;

            if (option is ThemeEntry)
            {
                // Any theme entry change rewrites the whole override dictionary from the theme's
                // local values, and reports None, so it never forces a re-register on its own.
                settings.SetPropertyValue(ThemeOverridesPropertyName, Theme.GetSerializedDictionaryWithLocalValues(true));
            }
            else
            {
                onChange = settings.SetOption(propertyName, option.Value);
            }

            // Every option is revisited, because one change can show or hide others.
            if (allOptions != null)
            {
                foreach (IProperty op in allOptions)
                {
                    UpdateOptionVisibility(settings, op);
                }
            }

            OnOptionChanged(settings, onChange, propertyName);
            return onChange;
        }

        /// <summary>
        /// Called whenever a display option has been changed. Use this to update the option visibility flags.
        /// </summary>
        protected virtual void UpdateOptionVisibility(ViewItemSettingBase settings, IProperty option)
        {
        }

        protected virtual void OnOptionChanged(ViewItemSettingBase settings, ViewItemOptionOnChange onChange,
                                               string propertyName = null)
        {
            // This ORs rather than overwrites, so a later change reported as None keeps a pending
            // re-register.
            NeedsRegister = NeedsRegister || onChange != ViewItemOptionOnChange.None;
        }

        /// <summary>
        /// Updates a single theme entry for <see cref="GetOptions(bool, bool)"/>. Always returns <see langword="true" />.
        /// </summary>
        protected virtual bool UpdateOrFilterThemeEntry(ThemeEntry entry, ViewItemSettingBase settings)
        {
            return true;
        }

        #endregion display options
    }
}
