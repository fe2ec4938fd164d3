/*
 * Shows one or more spectrum results in a chart and keeps its annotations, legend, title, axis
 * scales and snapshot in step with the item's settings. A result arrives either by direct
 * assignment (the three result properties or SetValue) or through the live and historical fetch
 * overrides, which fill _data; DoUpdateDisplay then hands its results, annotating results and
 * additional-point results to UpdateSpectra. UpdateSpectra pushes these into the Spectrum chart
 * model, builds axis annotations, recomputes the title and finally calls UpdateLegend, which
 * reconciles legend entries with the current graphs, limits, additional points and snapshot.
 * OnOptionChanged copies settings onto the chart and recomputes the associated result IDs that
 * both fetch methods pass on to their data sources.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Math.Calculation;
using CALREFEN.Platform.Windows.Toolkit.Product;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings;
using CALREFEN.UI.WPF.ViewModels.Result;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// Chart item for spectrum results that keeps whichever result shape it was given in one
    /// untyped field and exposes typed views of it.
    /// </summary>
    public class ResultViewItemSpectrumViewModel : ResultViewItemDataSourcedChartViewModelBase
    {
        #region Spectrum Source
        
        /// <summary>
        /// Holds a single spectrum, a spectrum array or a result list, whichever was assigned last;
        /// each typed property casts it and gets null for the other shapes.
        /// </summary>
        private object _result;
        /// <summary>
        /// Set by the live and historical fetches and nulled by DoClear; while non-null,
        /// SpectraResult reads from it instead of _result.
        /// </summary>
        private SpectrumViewItemData _data;
        /// <summary>
        /// IDs of annotating results sent with every data request; kept null rather than empty when
        /// nothing matches.
        /// </summary>
        private List<Guid> _associatedResults;
        /// <summary>
        /// Descriptions behind _associatedResults, used to decide which annotation styling options
        /// are visible.
        /// </summary>
        private List<ResultDescription> _associatedResultDescriptions;
        
        public override object Result => _result;
        /// <summary>
        /// The chart's own theme, created per instance in the constructor.
        /// </summary>
        public override Theme3Base Theme => Spectrum.Theme;

        public ISpectrumResult SpectrumResult
        {
            get => _result as ISpectrumResult;

            set
            {
                // Reference comparison, so assigning the same object again skips the redraw.
                if (_result == value) return;

                _result = value;
                // No associated or additional-point results are passed, so any annotations drawn
                // before are cleared.
                UpdateSpectra(_result, null, null);

                // Every result setter resets this timestamp to null.
                WaitForClearStartTime = null;
            }
        }

        public ISpectrumArrayResult SpectrumArrayResult
        {
            get => _result as ISpectrumArrayResult;

            set
            {
                if (_result == value) return;

                _result = value;
                UpdateSpectra(_result, null, null);

                WaitForClearStartTime = null;
            }
        }
        
        public List<IResult> SpectraResult
        {
            // After a fetch this returns the fetched list even when _result holds another shape.
            get => _data != null ? _data.Results : _result as List<IResult>;

            set
            {
                if (_result == value) return;

                _result = value;
                UpdateSpectra(_result, null, null);

                WaitForClearStartTime = null;
            }
        }
        
        /// <summary>
        /// Accepts null or any of the three shapes and returns false for anything else, leaving
        /// _result untouched; null clears the chart through UpdateSpectra(null, ...).
        /// </summary>
        protected override bool SetValue(object value)
        {
            var spectrum = value as ISpectrumResult;
            var spectrumArray = value as ISpectrumArrayResult;
            var spectra = value as List<IResult>;

            if (value != null && spectrum == null && spectrumArray == null && spectra == null)
            {
                return false;
            }

            // Takes the first non-null cast; for an object implementing both interfaces the same
            // reference is stored either way.
            _result = (object)spectrum ?? (object)spectrumArray ?? spectra;

            UpdateSpectra(_result, null, null);

            return true;
        }
        
        public SpectrumChartViewModelExt Spectrum { get; }

        /// <summary>
        /// Central redraw; returns without touching the chart when there is no model or while the
        /// validity check message is shown, so title, annotations and legend keep their previous
        /// state in those cases.
        /// </summary>
        protected virtual void UpdateSpectra(object result, List<IResult> associatedResults, List<IResult> resultsFromAdditionalPoints)
        {
            if (Model == null)
            {
                return;
            }
            
            if (Spectrum.Validity?.ModelCheckResult?.IsVisible == true)
            {
                return;
            }

            // The cast yields null when the item's data source does not implement the trace
            // interface.
            Spectrum.TraceDataSource = DataSource as IResultTraceDataSource;
            Spectrum.ResultsFromAdditionalPoints = resultsFromAdditionalPoints;

            Spectrum.CurrentSpectraSource = result;

            // Only double results with a non-NaN value become annotations; other result kinds and
            // NaN values are dropped.
            if (associatedResults != null)
            {
                var annotations = new List<ChartAnnotationBase>();
                foreach (var associatedResult in associatedResults.OfType<IDoubleResult>().Where(x => !double.IsNaN(x.Value)))
                {
                    if (associatedResult.Info.ResultTypeExtendedInfo is ResultTypeScalarExtendedInfo resultTypeScalarExtendedInfo)
                    {
                        // The X-axis flag is tested first, so a result flagged for both axes gets
                        // only an X-axis line.
                        if (resultTypeScalarExtendedInfo.SpectrumAnnotation.HasFlag(SpectrumAnnotationFlags.XAxis))
                        {
                            // Label format "{0}: {1:N2}": a result named Peak with value 1234.567
                            // shows as "Peak: 1,234.57" in an English culture; the string keys
                            // name the theme entries that style the line and label.
                            annotations.Add(new XAxisAnnotation(
                                new LazyLocalizationString(new LocalizableText(false, "{0}: {1:N2}", new object[] { new LazyLocalizationString(associatedResult.Info.GetResultName()), associatedResult.Value })),
                                associatedResult.Value,
                                "XAxisAnnotationLineColor",
                                "XAxisAnnotationLineThickness",
                                "XAxisAnnotationLabelBackgroundColor",
                                "XAxisAnnotationLabelColor",
                                "XAxisAnnotationLabelFontSize"));
                        }
                        else if (resultTypeScalarExtendedInfo.SpectrumAnnotation.HasFlag(SpectrumAnnotationFlags.YAxis))
                        {
                            annotations.Add(new YAxisAnnotation(
                                new LazyLocalizationString(new LocalizableText(false, "{0}: {1:N2}", new object[] { new LazyLocalizationString(associatedResult.Info.GetResultName()), associatedResult.Value })),
                                associatedResult.Value,
                                "YAxisAnnotationLineColor",
                                "YAxisAnnotationLineThickness",
                                "YAxisAnnotationLabelBackgroundColor",
                                "YAxisAnnotationLabelColor",
                                "YAxisAnnotationLabelFontSize"));
                        }
                    }
                }

                // An empty list is stored as null, the same as when no associated results were
                // supplied.
                Spectrum.Annotations = annotations.Any() ? annotations : null;
            }
            else
            {
                Spectrum.Annotations = null;
            }

            // Settings of another type give a null title setting to ComputeTitle.
            var settings = Model.Settings as SpectrumViewItemSettings;
            Spectrum.Title = ComputeTitle(settings?.Title);
            
            // The legend is rebuilt last so it reads the chart after the new source and additional
            // points were set.
            UpdateLegend();
        }

        /// <summary>
        /// Reconciles legend entries on a private copy: diffList starts with every existing entry,
        /// each entry still needed is removed from it, new ones are added, and whatever is left in
        /// diffList is deleted. The result is sorted and published on the app thread.
        /// </summary>
        private void UpdateLegend()
        {
            var results = EffectiveResultDescriptions;
            var legendEntries = Spectrum.Legend.Entries.Items.ToList();
            // A second copy, so removing matched entries does not alter the working list.
            var diffList = legendEntries.ToList();
            // Any non-null list, even an empty one, keeps the additional-point entry.
            var updateAdditionalLegendEntry = Spectrum.ResultsFromAdditionalPoints != null;
            var additionalResultsId = SpectrumChartViewModel.AdditionalPointResultId;
            
            // Limit graphs are tagged with the shared limit ID so the graph loop skips them and
            // they collapse into one legend entry.
            var limits = Spectrum.Limits.Graphs;
            if (limits != null)
            {
                foreach (var limit in limits)
                {
                    limit.ResultId = LimitGraphGuid;
                }
            }
            
            if (Spectrum.Graphs is { } graphs)
            { 
                // Graphs on the Delta axis never get their own legend entry.
                foreach (var graph in graphs.OfType<LineGraphViewModel>().Where(x => x.AxisId != "Delta"))
                {
                    // Untagged, limit and additional-point graphs are handled by the dedicated
                    // blocks below.
                    if (graph.ResultId == Guid.Empty ||
                        graph.ResultId == LimitGraphGuid ||
                        graph.ResultId == additionalResultsId)
                    {
                        continue;
                    }
                    
                    // Graphs whose result is no longer among the effective results get no entry,
                    // and an entry they had stays in diffList and is removed.
                    var resultDescription = results.FirstOrDefault(x => x.ResultID == graph.ResultId);

                    if (resultDescription == null)
                    {
                        continue;
                    }

                    // A second graph with the same result ID finds the entry just added and only
                    // overwrites its colour and label.
                    var legendItem = legendEntries.FirstOrDefault(x => x.ResultId == resultDescription.ResultID);
                    if (legendItem == null)
                    {
                        legendEntries.Add(new ChartLegendEntryListItemViewModel(Spectrum.Legend, graph.ResultId)
                        {
                            ColorThemeEntryKey = graph.StrokeColorThemeEntryKey,
                            Label = TitleGenerator?.ComputeSingleResultTitle(this, null, resultDescription)
                        });
                        // Newly added entries were never in diffList, so they survive the removal
                        // pass.
                        continue;
                    }
                    
                    diffList.Remove(legendItem);
                    // Existing entries take colour and label from the graph on every pass.
                    legendItem.ColorThemeEntryKey = graph.StrokeColorThemeEntryKey;
                    legendItem.Label = TitleGenerator?.ComputeSingleResultTitle(this, null, resultDescription);
                }
            }

            if (updateAdditionalLegendEntry)
            {
                var item = legendEntries.FirstOrDefault(x => x.ResultId == additionalResultsId);
                if (item == null)
                {
                    // Uses a fixed theme key and a localized label rather than a per-result title.
                    legendEntries.Add(new ChartLegendEntryListItemViewModel(Spectrum.Legend, additionalResultsId)
                    {
                        ColorThemeEntryKey = "AdditionalPointResultColor",
                        Label = "ChartLegendLabel_AdditionalPointResult".ToLocalizableText()
                    });
                }
                else
                {
                    diffList.Remove(item);
                }
            }

            if (limits != null && limits.Any())
            {
                var item = legendEntries.FirstOrDefault(x => x.ResultId == LimitGraphGuid);
                if (item == null)
                {
                    // One entry stands for all limit graphs together.
                    legendEntries.Add(new ChartLegendEntryListItemViewModel(Spectrum.Legend, LimitGraphGuid)
                    {
                        ColorThemeEntryKey = "LimitErrorColor",
                        Label = "ChartLegendLabel_Limits".ToLocalizableText()
                    });
                }
                else
                {
                    diffList.Remove(item);
                }
            }

            if (Spectrum.SnapshotSpectraSource is Snapshot snapshot)
            {
                // The snapshot entry is matched by snapshot ID, and its label is refreshed from
                // DisplayName on every pass.
                var item = legendEntries.FirstOrDefault(x => x.ResultId == snapshot.Id);
                if (item == null)
                {
                    legendEntries.Add(new ChartLegendEntryListItemViewModel(Spectrum.Legend, snapshot.Id)
                    {
                        ColorThemeEntryKey = "SnapshotColor",
                        Label = new LazyLocalizationString(snapshot.DisplayName)
                    });
                }
                else
                {
                    diffList.Remove(item);
                    item.Label = new LazyLocalizationString(snapshot.DisplayName);
                }
            }

            // Leftovers were not matched this pass, for example a result dropped from the
            // selection, limits that disappeared or a cleared snapshot.
            foreach (var itemToRemove in diffList)
            {
                legendEntries.Remove(itemToRemove);
            }
            
            // Result entries sort by their position in EffectiveResultDescriptions, then come
            // additional points, limits and the snapshot; with results [A, B] and entries B,
            // Limit, A the order becomes A (0), B (1), Limit. OrderBy is stable for equal keys.
            legendEntries = legendEntries.OrderBy(x => x.ResultId == additionalResultsId
                ? int.MaxValue - 2
                : x.ResultId == LimitGraphGuid ? int.MaxValue - 1 : x.ColorThemeEntryKey == "SnapshotColor" ? int.MaxValue : results.Select(y => y.ResultID).ToList().IndexOf(x.ResultId)).ToList();
            
            // Runs on the app thread. SequenceEqual compares entry references, so the collection
            // is replaced only when membership or order changed; the visible-entries flag is
            // refreshed in both cases.
            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
            {
                if (!legendEntries.SequenceEqual(Spectrum.Legend.Entries.Items))
                {
                    Spectrum.Legend.Entries.Items = new UIObservableCollection<ChartLegendEntryListItemViewModel>(legendEntries);
                }

                Spectrum.Legend.Entries.UpdateHasVisibleEntries();
            });
        }
        
        /// <summary>
        /// Only the three result setters in this class touch this value.
        /// </summary>
        public DateTime? WaitForClearStartTime { get; set; }
        
        #endregion

        /// <summary>
        /// Builds the chart with its own theme from the settings type's theme entries, taking only
        /// the first three of them when running in process, and shares the item's context commands
        /// as its popup.
        /// </summary>
        public ResultViewItemSpectrumViewModel(ResultViewItemViewModel item) : base(item)
        {
            Spectrum = new SpectrumChartViewModelExt
            {
                AutoTitleEnabled = false,
                ShowSpectrumType = false,
                Theme = ThemeManager2.CreateIndividualTheme(nameof(ResultViewItemSpectrumViewModel), ViewItemSettingReflector.GetThemeEntries(typeof(SpectrumViewItemSettings)).Take(Toolkit.UserInterface.IsInProcess ? 3 : int.MaxValue)),
                ContextPopup = ContextCommands
            };

            // Live display needs selected spectrum results; historical display also needs a
            // current measurement point, while selected measurement points are optional and feed
            // the additional points.
            RequiredLiveSelection = new[] { ResultViewsEventType.SelectedSpectrumResultsChanged };
            RequiredHistoricalSelection = new[] { ResultViewsEventType.SelectedSpectrumResultsChanged, ResultViewsEventType.CurrentMeasurementPointChanged };
            OptionalHistoricalSelection = new[] { ResultViewsEventType.SelectedMeasurementPointsChanged };
        }
        
        public override bool CanCreateSnapshot()
        {
            // True only when the first item of SpectraResult is a spectrum; a single result held
            // directly in _result gives no list and so returns false.
            return SpectraResult?.FirstOrDefault() is ISpectrumResult;
        }

        public override void CreateSnapshot(SnapshotSupportViewModel snapshotSupport)
        {
            // Uses the current title when it is non-empty, otherwise a title computed from a
            // default ChartTitle, inserted into the localized "Snapshot of {0}" pattern.
            var caption = string.Format("Snapshot of {0}".Localize(), !string.IsNullOrEmpty(Spectrum.Title.ToString()) ? Spectrum.Title : ComputeTitle(new ChartTitle()));
            
            if (!(SpectraResult?.FirstOrDefault() is ISpectrumResult spectrum))
            {
                return;
            }
            
            // Only the first spectrum of the list is captured.
            snapshotSupport.CreateAndSetSnapshot(caption, spectrum, this);
        }

        /// <summary>
        /// Only the snapshot overlay and the legend are refreshed; the displayed spectra are left
        /// as they are.
        /// </summary>
        public override void SetSnapshot(Snapshot snapshot)
        {
            Spectrum.SnapshotSpectraSource = snapshot;
            UpdateLegend();
        }

        public override IEnumerable<Snapshot> GetCompatibleSnapshots(IEnumerable<Snapshot> snapshots)
        {
            // Collects both the local and the global ID of each effective result and drops empty
            // IDs, so a snapshot whose result ID is empty never matches.
            var preferredResults = (EffectiveResultDescriptions ?? new List<ResultDescription>()).SelectMany(x => new[] {x.ResultID, x.GlobalResultId}).Where(x => !x.IsEmpty()).ToList();
            return snapshots.Where(x => x.Data is ISpectrumResult spectrumResult && preferredResults.Contains(spectrumResult.GetResultOrEmptyId()));
        }
        
        /// <summary>
        /// Needs an editor for its dialog host; the dialog lists the snapshot database and files,
        /// and the chosen item is passed to OnSnapshotImported.
        /// </summary>
        private void ImportSnapshot()
        {
            if (!(Editor is { } editor))
            {
                return;
            }

            var snapshotItem = SnapshotSupportViewModel.GetSnapshotSpectraDatabase(this);
            var fileItem = new FileDatabaseListItemViewModel(editor.DialogHost);
            var dialog = new DisplaySpectraDialogViewModel("ImportSnapshotDialogCaption".ToLocalizableText(), editor.DialogHost, OnSnapshotImported, new SpectraDatabaseListItemViewModelBase[] { snapshotItem, fileItem });
            editor.DialogHost.ShowDialog(dialog);
        }

        /// <summary>
        /// A picked snapshot is applied as is; a raw spectrum first becomes a new snapshot named
        /// after the list item and stamped with the spectrum's time. Other source types and a
        /// missing snapshot support are ignored.
        /// </summary>
        private void OnSnapshotImported(SpectraSourceListItemViewModelBase item)
        {
            if (item.Source is Snapshot snapshot)
            {
                SnapshotSupportViewModel.GetSupport(this)?.SetSnapshot(snapshot, this);
            }
            else if (item.Source is CALREFEN.Common.Data.Spectrum spectrum)
            {
                SnapshotSupportViewModel.GetSupport(this)?.CreateAndSetSnapshot(item.Name.ToString(), spectrum.TimeStamp, spectrum, this);
            }
        }
        
        protected override void ContextCommandsOnBeforeOpen()
        {
            base.ContextCommandsOnBeforeOpen();

            // The menu is extended each time it opens, and nothing is added without a model or at
            // least one effective result.
            if (Model == null || EffectiveResultDescriptions.Any() == false)
            {
                return;
            }

            ContextCommands.AddItem(new ContextCommandModel("Export...".ToLocalizableText(), new RelayCommand(ExportSpectra), null, false, "ExportIcon"));

            // Snapshot commands are placed at the index right after the Export entry.
            var index = ContextCommands.Count;
            SnapshotSupportViewModel.UpdateContextCommands(index, this);

            if (SnapshotSupportViewModel.CanSetOrCreateSnapshot(this))
            {
                ContextCommands.AddItem(new ContextCommandModel("Snapshot from anywhere...".ToLocalizableText(), new RelayCommand(ImportSnapshot), null, false, "ImportIcon"));
            }
        }
        
        /// <summary>
        /// Exports every spectrum of the current list, or of _result when there is no list, plus
        /// the active snapshot spectrum named with its save postfix; items that are not
        /// ISpectrumResult are dropped by OfType.
        /// </summary>
        private void ExportSpectra()
        {
            if (!(Editor is { } editor))
            {
                return;
            }
            
            var database = new ResultSpectraDatabaseListItemViewModel((SpectraResult?.Cast<object>() ?? new[] { _result }).OfType<ISpectrumResult>());
            if (Spectrum.SnapshotSpectraSource is Snapshot snapshot && snapshot.Data is ISpectrumResult spectrumResult)
            {
                var itemViewModel = database.AddResult(spectrumResult, new LazyLocalizationString(snapshot.DisplayName));
                itemViewModel.Name = itemViewModel.SaveNamePostFix;
            }
        
            var saveDialog = new DisplaySpectraDialogViewModel("ExportSpectraDialogCaption".ToLocalizableText(), editor.DialogHost, database);
            editor.DialogHost.ShowDialog(saveDialog);
        }

        #region Auto Scale Override
        
        /// <summary>
        /// Offered only when at least one axis scale is configured and its mode is not Disabled.
        /// </summary>
        public override bool CanApplyAutoScaleOverride => (Model?.Settings as SpectrumViewItemSettings) is { } settings && (settings.XAxisScale is { AxisScaleMode: not AxisScaleMode.Disabled } || settings.YAxisScale is { AxisScaleMode: not AxisScaleMode.Disabled });

        /// <summary>
        /// After the base toggle, an applied override puts both axes on AxisScale.Default;
        /// otherwise each axis returns to its configured scale, or Default when none is set.
        /// </summary>
        protected override void ToggleAutoScaleOverride()
        {
            base.ToggleAutoScaleOverride();
            
            if ((Model?.Settings as SpectrumViewItemSettings) is not { } settings)
            {
                return;
            }

            Spectrum.XAxisScale = !IsAutoScaleOverrideApplied && settings.XAxisScale != null ? settings.XAxisScale : AxisScale.Default;
            Spectrum.YAxisScale = !IsAutoScaleOverrideApplied && settings.YAxisScale != null ? settings.YAxisScale : AxisScale.Default;
        }
        
        #endregion
        
        #region Required data overrides

        /// <summary>
        /// Nulling _data first makes the redraw pass three nulls, clearing source, annotations and
        /// additional points.
        /// </summary>
        protected override void DoClear()
        {
            _data = null;
            DoUpdateDisplay();
        }
        
        protected override void DoGetLiveData(IViewItemLiveDataSource dataSource, ViewItemSetting model, ResultViewUserSelectionState selection)
        {
            // A direct cast: settings of another type throw InvalidCastException.
            var settings = (SpectrumViewItemSettings)model.Settings;
            var results = EffectiveResultDescriptions;
            var resultIds = results.Select(x => x.ResultID).ToList();
            var associatedResults = _associatedResults;
            // Without a configured filter a new TrendFilter is used.
            var filter = settings.Filter ?? new TrendFilter();
            
            // The first term is 1 when ShowPrevious is on or the delta mode is Delta; the second
            // is PreviousN for exactly one scalar result, and short-circuiting keeps results[0]
            // from being read otherwise. ShowPrevious off, Delta, two results gives max(1, 0) = 1;
            // one scalar result with PreviousN = 5 gives 5.
            var numberOfRequiredPreviousResults = System.Math.Max(!settings.ShowPrevious && settings.DeltaDisplay != SpectrumDeltaDisplay.Delta ? 0 : 1, resultIds.Count == 1 && results[0].ResultType == ResultType.Scalar ? settings.PreviousN : 0);
            _data = ((ISpectrumViewItemLiveDataSource)dataSource).GetNewestSpectrumViewItemData(InstanceId, resultIds, filter, numberOfRequiredPreviousResults, associatedResults);
        }

        protected override void DoGetHistoricalData(object dataSource, Guid requestId, ViewItemSetting model, ResultViewUserSelectionState selection)
        {
            var settings = (SpectrumViewItemSettings)model.Settings;
            var results = EffectiveResultDescriptions;
            var resultIds = results.Select(x => x.ResultID).ToList();
            var associatedResults = _associatedResults;
            // Without a current measurement point the default ID is requested.
            var point = selection.CurrentMeasurementPoint ?? default(GlobalMeasurementPointId);
            var numberOfRequiredPreviousResults = System.Math.Max(!settings.ShowPrevious && settings.DeltaDisplay != SpectrumDeltaDisplay.Delta ? 0 : 1, resultIds.Count == 1 && results[0].ResultType == ResultType.Scalar ? settings.PreviousN : 0);
            List<GlobalMeasurementPointId> additionalPoints = null;

            if (resultIds.Any())
            {
                // Extra points must have an index and differ from the current point; they are only
                // collected when some result is selected.
                additionalPoints = selection.MeasurementPoints?
                    .Where(x => x.Index != null && !Equals(x, point))
                    .Take(100) // Just as a failsafe to not cause system to freeze when includes to many points
                    .ToList();
            }
            
            var ds = ((ISpectrumViewItemDataSource)dataSource);
            // _data is passed by reference so the cancellable helper can assign the fetched data.
            RequestHistoricalDataCancellable(ref _data, () => ds.GetSpectrumViewItemData(requestId, resultIds, point, numberOfRequiredPreviousResults, associatedResults, additionalPoints));
        }

        protected override void DoUpdateDisplay()
        {
            // With no data all three arguments are null, which clears the chart.
            UpdateSpectra(_data?.Results, _data?.AnnotatingResults, _data?.ResultsFromAdditionalPoints);
        }
        
        #endregion

        protected override void OnEffectiveResultDescriptionsChanged()
        {
            // Associated IDs are refreshed before the base handler runs.
            UpdateAssociatedResults();
            base.OnEffectiveResultDescriptionsChanged();
        }

        /// <summary>
        /// Associated results exist only for exactly one effective result: its graph node's
        /// annotating results are kept when they match any annotation definition in the settings. A
        /// missing node, absent annotation settings or no match leaves both fields null.
        /// </summary>
        private void UpdateAssociatedResults()
        {
            var results = EffectiveResultDescriptions;
            var source = results.Count != 1 ? null : ResultGraph?[results[0].ResultID];
            var associatedResultDescriptions = source?.GetAnnotatingResults();
            var annotations = (Model?.Settings as SpectrumViewItemSettings)?.Annotations;
            _associatedResultDescriptions = (associatedResultDescriptions != null && associatedResultDescriptions.Any() && annotations != null ? associatedResultDescriptions.Where(x => annotations.Definitions.Any(y => y.IsMatch(x))).Select(x => x.Result).ToList() : null);
            _associatedResults = _associatedResultDescriptions?.Select(x => x.ResultID).ToList();

            // An empty match list is normalized to null for both fields.
            if (_associatedResults != null && _associatedResults.Any() == false)
            {
                _associatedResults = null;
                _associatedResultDescriptions = null;
            }
        }

        /// <summary>
        /// Two passes set visibility, first by option name and then by category; an option hit by
        /// both ends with the category result.
        /// </summary>
        protected override void UpdateOptionVisibility(ViewItemSettingBase settings, IProperty option)
        {
            var spectrumViewSettings = (SpectrumViewItemSettings)settings;
            var results = EffectiveResultDescriptions;

            switch (option.Name)
            {
                case nameof(SpectrumViewItemSettings.DeltaDecimals):
                case nameof(SpectrumViewItemSettings.DeltaTitle):
                case nameof(SpectrumViewItemSettings.DeltaYAxisScale):
                    option.IsVisible = spectrumViewSettings.DeltaDisplay != SpectrumDeltaDisplay.None;
                    break;
                case nameof(SpectrumViewItemSettings.Annotations):
                    // GetThem supplies the candidate annotating results; the option shows only if
                    // there is at least one.
                    option.IsVisible = GetThem()?.Any() == true;
                    break;
                case nameof(SpectrumViewItemSettings.PreviousN):
                    var isResultMapped = (TitleGenerator as ViewItemTitleGenerator)?.ResultPrefixMap != null;
                    // Shown only for a single scalar result when the title generator has no result
                    // prefix map.
                    option.IsVisible = EffectiveResultDescriptions.Count == 1 && EffectiveResultDescription.ResultType == ResultType.Scalar && !isResultMapped;
                    break;
                case "TitleFontSize":
                case "TitleColor":
                case "TitleBackgroundColor":
                    // Title styling stays visible while either the main title or a shown delta
                    // title is displayed.
                    option.IsVisible = (spectrumViewSettings.Title != null && spectrumViewSettings.Title.ChartTitleMode != ChartTitleMode.Hidden) || (spectrumViewSettings.DeltaDisplay != SpectrumDeltaDisplay.None  && spectrumViewSettings.DeltaTitle != null && spectrumViewSettings.DeltaTitle.ChartTitleMode != ChartTitleMode.Hidden);
                    break;
                case "LegendFontSize":
                    option.IsVisible = spectrumViewSettings.ShowLegend;
                    break;
                case "PreviousOpacity":
                    option.IsVisible = spectrumViewSettings.ShowPrevious;
                    break;
                case "XAxisAnnotationLabelFontSize":
                case "XAxisAnnotationLineThickness":
                case "XAxisAnnotationLineColor":
                case "XAxisAnnotationLabelBackgroundColor":
                case "XAxisAnnotationLabelColor":
                    // Visible only when some associated description carries the X-axis annotation
                    // flag.
                    option.IsVisible = _associatedResultDescriptions != null && _associatedResultDescriptions.Any(x => x.ResultTypeExtendedInfo is ResultTypeScalarExtendedInfo resultTypeScalarExtendedInfo && resultTypeScalarExtendedInfo.SpectrumAnnotation.HasFlag(SpectrumAnnotationFlags.XAxis));
                    break;
                case "YAxisAnnotationLabelFontSize":
                case "YAxisAnnotationLineThickness":
                case "YAxisAnnotationLineColor":
                case "YAxisAnnotationLabelBackgroundColor":
                case "YAxisAnnotationLabelColor":
                    // Visible only when some associated description carries the Y-axis annotation
                    // flag.
                    option.IsVisible = _associatedResultDescriptions != null && _associatedResultDescriptions.Any(x => x.ResultTypeExtendedInfo is ResultTypeScalarExtendedInfo resultTypeScalarExtendedInfo && resultTypeScalarExtendedInfo.SpectrumAnnotation.HasFlag(SpectrumAnnotationFlags.YAxis));
                    break;
            }
            
            switch (option.Category)
            {
                case "ThemeEntryCategory_AdditionalPointResult":
                    // Requires IsGarmerio, a history editor and exactly one result.
                    option.IsVisible = Toolkit.UserInterface.IsGarmerio && Editor?.IsHistory == true && results.Count == 1;
                    break;
                case "ThemeEntryCategory_DeltaDisplay":
                    option.IsVisible = spectrumViewSettings.DeltaDisplay != SpectrumDeltaDisplay.None;
                    break;
                case "ThemeEntryCategory_Legend":
                    option.IsVisible = spectrumViewSettings.ShowLegend;
                    break;
            }

            // Ends the method; the local function below is only reached through its call.
            return;

            // Without dynamic selection these are the annotating results of the single result's
            // node, otherwise those of every enabled scalar node in the graph.
            IEnumerable<ResultGraphNode> GetThem()
            {
                if (!IsDynamicResultSelectionEnabled)
                {
                    return results.Count != 1 ? (IEnumerable<ResultGraphNode>)null : ResultGraph?[results[0].ResultID]?.GetAnnotatingResults();
                }
                
                return ResultGraph?.IdToNode.Values.Where(x => x.IsEnabled && x.Result.ResultType == ResultType.Scalar).SelectMany(x => x.GetAnnotatingResults());
            }
        }

        /// <summary>
        /// Returns false to hide an entry. Names beginning with "Spectrum.Result" carry a two-digit
        /// result index right after that prefix; all other entries pass unchanged.
        /// </summary>
        protected override bool UpdateOrFilterThemeEntry(ThemeEntry entry, ViewItemSettingBase settings)
        {
            if (!entry.Name.StartsWith("Spectrum.Result"))
            {
                return true;
            }

            if (IsDynamicResultSelectionEnabled && EffectiveResultDescriptions.Any() == false)
            {
                // With dynamic selection and no results, a name such as "Spectrum.Result02Color"
                // of a non-double type gets the label ID "ThemeEntryLabel_Result02Color".
                var localizationId = entry.Type == typeof(double) ? "ThemeEntryLabel_Result00LineThickness" : "ThemeEntryLabel_Result00Color";
                entry.DisplayName = localizationId.Replace("00", entry.Name.Substring("Spectrum.Result".Length, 2));
                entry.Category = "ThemeEntryCategory_Results";
                return true;
            }
            
            var results = EffectiveResultDescriptions;
            // The two digits parse with the invariant culture, so "02" gives index 2; non-digit
            // characters would make int.Parse throw.
            var index = int.Parse(entry.Name.Substring("Spectrum.Result".Length, 2), CultureInfo.InvariantCulture);

            // An index of 2 with two results is out of range, so the entry is hidden.
            if (results.Count <= index)
            {
                return false;
            }

            var source = ResultGraph?[results[index].ResultID];
            if (source != null)
            {
                // Without a graph node for the result, the entry is kept with its existing label
                // and category.
                entry.DisplayName = entry.Type == typeof(double) ? "ThemeEntryLabel_SnapshotLineThickness" : "ThemeEntryLabel_SnapshotColor";
                entry.Category = source.GetLocalizableResultNameWithPelbeVelCategory().LocalizedValue?.ToString();
            }
            return true;
        }

        protected override void OnOptionChanged(ViewItemSettingBase settings, ViewItemOptionOnChange onChange, string propertyName = null)
        {
            // A direct cast, so settings of another type throw.
            var spectrumSettings = (SpectrumViewItemSettings)settings;

            Spectrum.XAxisScale = !IsAutoScaleOverrideApplied && spectrumSettings.XAxisScale != null ? spectrumSettings.XAxisScale : AxisScale.Default;
            Spectrum.YAxisScale = !IsAutoScaleOverrideApplied && spectrumSettings.YAxisScale != null ? spectrumSettings.YAxisScale : AxisScale.Default;
            // With IsGarmerio and Decimals 3 the format is "N3"; a negative count, or IsGarmerio
            // off, uses "0.#####", up to five decimals.
            Spectrum.YAxisNumberFormat = spectrumSettings.Decimals >= 0 && Toolkit.UserInterface.IsGarmerio ? $"{FormattableString.Invariant($"N{spectrumSettings.Decimals}")}" : "0.#####";
            Spectrum.ShowPrevious = spectrumSettings.ShowPrevious;
            Spectrum.PreviousN = spectrumSettings.PreviousN;
            Spectrum.DeltaYAxisNumberFormat = spectrumSettings.DeltaDecimals >= 0 && Toolkit.UserInterface.IsGarmerio ? $"{FormattableString.Invariant($"N{spectrumSettings.DeltaDecimals}")}" : "0.#####";
            Spectrum.DeltaDisplay = spectrumSettings.DeltaDisplay;
            Spectrum.DeltaYAxisScale = spectrumSettings.DeltaYAxisScale;
            Spectrum.DeltaTitle = ComputeDeltaTitle(spectrumSettings.DeltaTitle, Spectrum.DeltaDisplay);
            var resultGraph = ResultGraph;
            // Keyed by each evaluation description's result ID, so two descriptions with the same
            // result ID would make ToDictionary throw.
            Spectrum.DefaultLimits = EffectiveResultDescriptions.Select(x => resultGraph?[x.ResultID]?.EvaluationDescription as SpectralEvaluationDescription).Where(x => x != null).ToDictionary(x => x.Result.ResultID);
            Spectrum.Title = ComputeTitle(spectrumSettings.Title);
            Spectrum.Legend.IsVisible = spectrumSettings.ShowLegend;
            Spectrum.Theme.LoadLocalValuesFromSerializedDictionary(spectrumSettings.ThemeOverrides, true);
            
            // Recomputed here because the Annotations setting filters the associated results.
            UpdateAssociatedResults();
            SnapshotSupportViewModel.RestoreSnapshot(this);

            // In process and without a preview source, the chart redraws straight from _result.
            if (Toolkit.UserInterface.IsInProcess && !HasPreviewDataSource)
            {
                UpdateSpectra(_result, null, null);
            }

            base.OnOptionChanged(settings, onChange, propertyName);
        }

        #region Constants

        /// <summary>
        /// Created once per process and shared by all instances; it tags limit graphs and their
        /// single legend entry.
        /// </summary>
        private static readonly Guid LimitGraphGuid = Guid.NewGuid();

        /// <summary>
        /// Null and Hidden both hide the delta title; CustomTitle uses its text; any other mode
        /// shows the localized description of the delta display mode.
        /// </summary>
        private static LazyLocalizationString ComputeDeltaTitle(ChartTitle chartTitle, SpectrumDeltaDisplay deltaDisplay)
        {
            if (chartTitle == null) return null;
            
            switch (chartTitle.ChartTitleMode)
            {
                case ChartTitleMode.Hidden: return null;
                case ChartTitleMode.CustomTitle: return new LazyLocalizationString(chartTitle.CustomTitle);
                default: return new LazyLocalizationString(deltaDisplay.ToDescription().ToLocalizableText());
            }
        }
        
        #endregion
    }
}
