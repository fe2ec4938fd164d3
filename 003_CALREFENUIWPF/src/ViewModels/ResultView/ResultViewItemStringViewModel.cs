/*
 * Shows a single string result together with a generated title. The value reaches `Text` in two
 * ways: directly, through the `StringResult` setter or `SetValue`, or through the fetch methods,
 * which fill `_data` for `DoUpdateDisplay` to show. `_stringResult` and `_data` are kept apart:
 * `DoUpdateDisplay` reads only `_data`, while `OnOptionChanged` prefers `_data` and falls back to
 * `_stringResult`. `OnOptionChanged` also recomputes the title and reloads the theme overrides.
 */
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Math.Calculation;
using CALREFEN.Messaging;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.UI.WPF.Controllers.MenuCommands;
using CALREFEN.UI.WPF.Theming;

// ReSharper disable PropertyChangedEventWithoutPropertyName

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ResultViewItemStringViewModel : ResultViewItemDataSourcedResultViewModelBase
    {
        IStringResult _stringResult;
        string _text;
        LazyLocalizationString _title;

        /// <summary>
        /// Returns the directly assigned result, not the fetched `_data`.
        /// </summary>
        public override object Result => StringResult;

        /// <summary>
        /// Assigning a different result updates `Text` and resets `WaitForClearStartTime`.
        /// Assigning the same reference does nothing.
        /// </summary>
        public IStringResult StringResult
        {
            get => _stringResult;
            set
            {
                if (value == _stringResult)
                    return;
                _stringResult = value;
                UpdateText(_stringResult);
                WaitForClearStartTime = null;
            }
        }
        /// <summary>
        /// Accepts null or an `IStringResult`; any other type returns false and changes nothing.
        /// Unlike the `StringResult` setter, this does not reset `WaitForClearStartTime`.
        /// </summary>
        protected override bool SetValue(object value)
        {
            IStringResult result = value as IStringResult;
            if (value != null && result == null)
                return false;
            
            _stringResult = result;
            UpdateText(result);
            return true;
        }
        public string Text
        {
            get => _text;
            set
            {
                if (value == _text)
                    return;
                _text = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// A null result gives a null `Text`.
        /// </summary>
        void UpdateText(IStringResult result)
        {
            Text = result?.Value;
        }
        public LazyLocalizationString Title
        {
            get => _title;
            set
            {
                if (value == _title)
                    return;
                _title = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Delegates to `TitleGenerator` with the title settings and the effective result
        /// description. A null `TitleGenerator` sets `Title` to null. Settings of another type pass
        /// null title settings to the generator.
        /// </summary>
        void UpdateTitle()
        {
            StringViewItemSettings settings = Model?.Settings as StringViewItemSettings;
            Title = TitleGenerator?.ComputeSingleResultTitle(this, settings?.Title, EffectiveResultDescription);
        }

        public override Theme3Base Theme { get; }

        /// <summary>
        /// The theme entries are read under the same "StringResult" name that prefixes the
        /// font-size option checked in `UpdateOptionVisibility`. When the UI runs in process, only
        /// the first entry is taken.
        /// </summary>
        public ResultViewItemStringViewModel(ResultViewItemViewModel item) : base(item)
        {
            Theme = ThemeManager2.CreateIndividualTheme(nameof(ResultViewItemStringViewModel),
                global::CALREFEN.Platform.Windows.Toolkit.Product.ViewItemSettingReflector.GetThemeEntries(
                        typeof(StringViewItemSettings),
                        "StringResult",
                        nameof(StringViewItemSettings.ThemeOverrides))
                    .Take(UserInterface.IsInProcess ? 1 : int.MaxValue));
        }
        
        /// <summary>
        /// Holds the fetched data and takes precedence over `_stringResult` when options change.
        /// </summary>
        StringViewItemData _data;
        public DateTime? WaitForClearStartTime { get; set; }

        /// <summary>
        /// Only the fetched data are dropped; `_stringResult` is kept. As a result, a later option
        /// change shows the stored result again.
        /// </summary>
        protected override void DoClear()
        {
            _data = null;
            DoUpdateDisplay();
        }

        /// <summary>
        /// Without an effective result description, nothing is requested and `_data` becomes null.
        /// </summary>
        protected override void DoGetLiveData(IViewItemLiveDataSource dataSource, ViewItemSetting model, ResultViewUserSelectionState selection)
        {
            ResultDescription resultDescription = EffectiveResultDescription;
            IStringViewItemLiveDataSource liveDataSource = (IStringViewItemLiveDataSource)dataSource;
            _data = resultDescription == null ? 
                    null :
                    liveDataSource.GetNewestStringViewItemData(InstanceId, resultDescription.ResultID);
        }

        /// <summary>
        /// With no current measurement point, a default id is used, and a null index falls back to
        /// 1. Data are fetched when a description or a preview source exists. With a preview source
        /// but no description, `Guid.Empty` is passed as the result id.
        /// </summary>
        protected override void DoGetHistoricalData(object dataSource, Guid requestId, ViewItemSetting model, ResultViewUserSelectionState selection)
        {
            ResultDescription resultDescription = EffectiveResultDescription;
            GlobalMeasurementPointId measurementPointId = selection.CurrentMeasurementPoint ?? default;
            IStringViewItemDataSource historicalSource = (IStringViewItemDataSource)dataSource;
            _data = (resultDescription == null && !HasPreviewDataSource) ?
                null :
                historicalSource.GetStringViewItemData(resultDescription?.ResultID ?? Guid.Empty,
                                                       measurementPointId.RunId, 
                                                       measurementPointId.UnitId,
                                                       measurementPointId.UnitCreateTime, 
                                                       measurementPointId.Index ?? 1);
        }

        /// <summary>
        /// A null `_data` makes `Text` null, even when `_stringResult` holds a value.
        /// </summary>
        protected override void DoUpdateDisplay()
        {
            UpdateText(_data?.Result);
        }

        /// <summary>
        /// Only the title font-size option is affected; it is visible when a title is configured
        /// and its mode is not automatic.
        /// </summary>
        protected override void UpdateOptionVisibility(ViewItemSettingBase settings, IProperty option)
        {
            StringViewItemSettings stringViewItemSettings = (StringViewItemSettings)settings;
            if (option.Name == "StringResult.TitleFontSize")
                option.IsVisible = stringViewItemSettings.Title != null && 
                                   stringViewItemSettings.Title.ChartTitleMode != ChartTitleMode.ShowAutomaticTitle;
        }
        protected override void OnOptionChanged(ViewItemSettingBase settings, ViewItemOptionOnChange onChange, string propertyName = null)
        {
            // The title is computed before the theme overrides are loaded; the text is then
            // refreshed from the fetched data, or the stored result when nothing was fetched, and
            // the base handler runs last.
            UpdateTitle();

            StringViewItemSettings stringViewItemSettings = (StringViewItemSettings)settings;

            Theme.LoadLocalValuesFromSerializedDictionary(stringViewItemSettings.ThemeOverrides, true);
            UpdateText(_data != null ? _data.Result : _stringResult);
            base.OnOptionChanged(settings, onChange, propertyName);
        }
    }
}
