/*
 * Shows a status text, and optionally a custom title, for a result view item whose data come from
 * one status channel. Status data reach the `_data` field in three ways: directly through
 * `SetValue`, from a live source in `DoGetLiveData`, or from a historical source in
 * `DoGetHistoricalData`. `UpdateText` turns `_data` into `Text`, either at once or through
 * `DoUpdateDisplay`. The title and the theme overrides are refreshed together in
 * `OnOptionChanged`, which then hands over to the base handler.
 */
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Math.Calculation;
using CALREFEN.Messaging;
using CALREFEN.Messaging.ApplicationEvents;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.UI.WPF.Controllers.MenuCommands;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ResultViewItemStatusViewModel : ResultViewItemDataSourcedResultViewModelBase
    {
        LazyLocalizationString _text;
        LazyLocalizationString _title;

        /// <summary>
        /// No result object is exposed; the status is kept in `_data` instead.
        /// </summary>
        public override object Result => null;

        /// <summary>
        /// Accepts null, which clears the status, or a `StatusViewItemData`. Any other type returns
        /// false and leaves `_data` and `Text` unchanged; for example, passing a string returns
        /// false.
        /// </summary>
        protected override bool SetValue(object value)
        {
            StatusViewItemData data = value as StatusViewItemData;
            if (value != null && data == null)
                return false;

            _data = data;
            UpdateText();
            return true;
        }
        /// <summary>
        /// Compares with `==` and raises `PropertyChanged` only when the new value differs.
        /// </summary>
        public LazyLocalizationString Text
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
        /// When `_data` is null, `Text` is not set to null; it becomes a wrapper built from a null
        /// status.
        /// </summary>
        void UpdateText()
        {
            Text = new LazyLocalizationString(_data?.Status);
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
        /// If the settings are missing or of another type, `Title` keeps its current value. A
        /// custom title is shown only in `ShowCustomTitle` mode; any other mode, or a null `Title`
        /// settings object, sets `Title` to null.
        /// </summary>
        void UpdateTitle()
        {
            StatusViewItemSettings settings = Model?.Settings as StatusViewItemSettings;
            if (settings == null)
                return;
            
            Title = (settings.Title is
                { ChartTitleMode: ChartTitleMode.ShowCustomTitle })
                ? new LazyLocalizationString(settings.Title?.CustomTitle)
                : null;
        }

        public override Theme3Base Theme { get; }

        /// <summary>
        /// The theme is built from the `StatusViewItemSettings` theme entries, with
        /// `ThemeOverrides` as the override property. When the UI runs in process, only the first
        /// entry is taken.
        /// </summary>
        public ResultViewItemStatusViewModel(ResultViewItemViewModel item) : base(item)
        {
            Theme = UI.WPF.Theming.ThemeManager2.CreateIndividualTheme(nameof(ResultViewItemStatusViewModel),
                global::CALREFEN.Platform.Windows.Toolkit.Product.ViewItemSettingReflector.GetThemeEntries(
                        typeof(StatusViewItemSettings),
                        null,
                        nameof(StatusViewItemSettings.ThemeOverrides))
                    .Take(UserInterface.IsInProcess ? 1 : int.MaxValue));
        }
        
        /// <summary>
        /// Holds the last set or fetched status data; it is null after `DoClear` or when a fetch
        /// returns nothing.
        /// </summary>
        StatusViewItemData _data;
        public DateTime? WaitForClearStartTime { get; set; }

        /// <summary>
        /// Dropping the data and then refreshing makes `Text` show an empty status.
        /// </summary>
        protected override void DoClear()
        {
            _data = null;
            DoUpdateDisplay();
        }

        /// <summary>
        /// The casts throw `InvalidCastException` if the settings or the data source are of another
        /// type. Data are requested only when both a channel other than None and a controller name
        /// are set; with channel None, `_data` becomes null.
        /// </summary>
        protected override void DoGetLiveData(IViewItemLiveDataSource dataSource, ViewItemSetting model, ResultViewUserSelectionState selection)
        {
            StatusViewItemSettings settings = (StatusViewItemSettings)model.Settings;
            string controllerName = settings.ProcessControllerName;
            StatusChannel channel = settings.StatusChannel;
            IStatusViewItemLiveDataSource statusViewItemLiveDataSource = (IStatusViewItemLiveDataSource)dataSource;
            _data = (channel != StatusChannel.None && controllerName != null) ? 
                statusViewItemLiveDataSource.GetNewestStatusViewItemData(InstanceId, controllerName, channel) : 
                null;
        }

        /// <summary>
        /// Unlike the live path, the controller name is not used here, and `_data` is filled only
        /// when a preview data source exists.
        /// </summary>
        protected override void DoGetHistoricalData(object dataSource, Guid requestId, ViewItemSetting model, ResultViewUserSelectionState selection)
        {
            StatusChannel channel = ((StatusViewItemSettings)model.Settings).StatusChannel;
            IStatusViewItemDataSource statusViewItemDataSource = (IStatusViewItemDataSource)dataSource;
            _data = HasPreviewDataSource ? statusViewItemDataSource.GetStatusViewItemData(channel) : null;
        }

        /// <summary>
        /// Only the text is refreshed here; the title changes only through `OnOptionChanged`.
        /// </summary>
        protected override void DoUpdateDisplay()
        {
            UpdateText();
        }

        /// <summary>
        /// The controller-name option is always hidden. The title font size is shown only when a
        /// title is configured and its mode is not automatic; every other option keeps its
        /// visibility.
        /// </summary>
        protected override void UpdateOptionVisibility(ViewItemSettingBase settings, IProperty option)
        {
            var statusViewItemSettings = (StatusViewItemSettings)settings;
            string name = option.Name;
            if (name == nameof(StatusViewItemSettings.ProcessControllerName))
                option.IsVisible = false;
            else if (name == "Status.TitleFontSize")
                option.IsVisible = statusViewItemSettings.Title != null && 
                                   statusViewItemSettings.Title.ChartTitleMode != ChartTitleMode.ShowAutomaticTitle;
        }
        /// <summary>
        /// The theme overrides are loaded first, then the title is recomputed, and the base handler
        /// runs last.
        /// </summary>
        protected override void OnOptionChanged(ViewItemSettingBase settings, ViewItemOptionOnChange onChange, string propertyName = null)
        {
            StatusViewItemSettings statusViewItemSettings = (StatusViewItemSettings)settings;
            Theme.LoadLocalValuesFromSerializedDictionary(statusViewItemSettings.ThemeOverrides, true);
            UpdateTitle();
            base.OnOptionChanged(settings, onChange, propertyName);
        }
    }
}
