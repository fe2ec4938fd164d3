/*
 * Shows one complex-valued result as a polar chart and keeps the chart in step with the view
 * item's settings. Data reaches the chart by one of two paths. A value handed in through
 * PolarResult or SetValue is wrapped in PolarViewItemData at once. A live or historical fetch
 * stores _data, which DoUpdateDisplay draws later. Both paths end in UpdateChart, which does
 * nothing until a Model is attached, while option changes push title, axis scales, number format
 * and theme overrides into the shared SCPolarChartViewModel.
 */
using System;
using System.Linq;
using CALREFEN.Math.Calculation;
using CALREFEN.Babel;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.Platform.Windows.Toolkit.Product;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.ViewModels.Result;
using Colors = System.Windows.Media.Colors;
using FontStyles = System.Windows.FontStyles;

namespace CALREFEN.UI.WPF.ViewModels.ResultView;

public class ResultViewItemPolarViewModel : ResultViewItemDataSourcedChartViewModelBase
{
	#region Private Fields

	/// <summary>
	/// Last result set directly; it is compared by reference, so setting the same object again does
	/// not redraw.
	/// </summary>
	private IComplexResult _polarResult;
	/// <summary>
	/// Data from the most recent live or historical fetch; it is drawn only by DoUpdateDisplay or
	/// by an in-process option change, and DoClear sets it to null.
	/// </summary>
	private PolarViewItemData _data;

	#endregion

	#region Constructors

	public ResultViewItemPolarViewModel(ResultViewItemViewModel item) : base(item)
	{
		// The theme is built from the theme entries declared on PolarViewItemSettings; when
		// running in-process only the first two entries are kept.
		Chart = new SCPolarChartViewModel
		{
			Theme = ThemeManager2.CreateIndividualTheme(nameof(ResultViewItemPolarViewModel),
				ViewItemSettingReflector.GetThemeEntries(typeof(PolarViewItemSettings), themeOverridesPropertyName: nameof(PolarViewItemSettings.ThemeOverrides))
					.Take(UserInterface.IsInProcess ? 2 : int.MaxValue)),
			ContextPopup = ContextCommands
		};

		// Live mode refetches when the selected complex result changes; historical mode also
		// refetches when the current measurement point moves.
		this.RequiredLiveSelection = new[] { ResultViewsEventType.SingleSelectedComplexResultChanged };
		this.RequiredHistoricalSelection = new[] { ResultViewsEventType.SingleSelectedComplexResultChanged, ResultViewsEventType.CurrentMeasurementPointChanged };
	}

	#endregion

	#region Properties

	public override object Result => PolarResult;

	public SCPolarChartViewModel Chart { get; private set; }

	public override Theme3Base Theme => Chart.Theme;

	/// <summary>
	/// PolarResult
	/// </summary>
	public IComplexResult PolarResult
	{
		get => _polarResult;
		set
		{
			if (value == _polarResult) return;

			_polarResult = value;
			UpdateChart(_polarResult == null ? null : new PolarViewItemData(_polarResult));
			// Assigning a result directly ends any pending wait for a clear.
			WaitForClearStartTime = null;
		}
	}

	/// <summary>
	/// Returns true when the shown value changed. A complex result replaces the current one unless
	/// it is the same object. Any other value clears the chart only when ViewResult is null.
	/// Otherwise the chart is left as it is, and the method returns true only when the value itself
	/// is null.
	/// </summary>
	protected override bool SetValue(object value)
	{
		if (value is IComplexResult complexResult)
		{
			if (complexResult == _polarResult) return false;


			_polarResult = complexResult;
			UpdateChart(_polarResult == null ? null : new PolarViewItemData(_polarResult));
			return true;
		}

		if (this.ViewResult == null)
		{
			_polarResult = null;
			UpdateChart(null);
			return true;
		}

		return value == null;
	}

	private void UpdateChart(PolarViewItemData result)
	{
		// Without a Model there are no settings to build the title from, so the chart stays as it
		// is until a later call.
		if (Model == null) return;

		// The cast yields null for any other settings type, and ComputeTitle then receives a null
		// title.
		Chart.Title.Text = this.ComputeTitle((Model.Settings as PolarViewItemSettings)?.Title);
		Chart.SetValue(result);
	}

	/// <summary>
	/// Gets or sets the <see cref="DateTime"/> that the most recent request to clear the chart was enacted.
	/// This is important because it's not always possible to clear the chart synchronously, so any data that
	/// was requested before the clear WAS enacted will need to be discarded (checking for
	/// <see cref="WaitForClearStartTime"/> being <c>null</c>).
	/// </summary>
	/// <value>The wait for clear start time.</value>
	public DateTime? WaitForClearStartTime { get; set; }

	#endregion

	#region Public Methods

	/// <summary>
	/// True only when at least one axis has an explicit non-default scale mode; with both axes null
	/// or Default, the override would have nothing to switch off.
	/// </summary>
	public override bool CanApplyAutoScaleOverride =>
		Model is { Settings: PolarViewItemSettings polarSettings } &&
		((polarSettings.XAxisScale != null && polarSettings.XAxisScale.AxisScaleMode != AxisScaleMode.Default) ||
		 (polarSettings.YAxisScale != null && polarSettings.YAxisScale.AxisScaleMode != AxisScaleMode.Default));

	protected override void ToggleAutoScaleOverride()
	{
		// The base call runs first, so IsAutoScaleOverrideApplied already holds the new state when
		// the scales are chosen below.
		base.ToggleAutoScaleOverride();

		var settings = Model?.Settings as PolarViewItemSettings;
		if (settings == null) return;

		// Example: with a configured X scale, applying the override sets AxisScale.Default and
		// removing it restores the configured scale; a null configured scale always yields
		// Default.
		Chart.XAxisScale = !IsAutoScaleOverrideApplied && settings.XAxisScale != null ? settings.XAxisScale : AxisScale.Default;
		Chart.YAxisScale = !IsAutoScaleOverrideApplied && settings.YAxisScale != null ? settings.YAxisScale : AxisScale.Default;
	}

	#endregion

	#region Overrides of ResultViewItemViewModelBase

	protected override void DoClear()
	{
		_data = null;
		DoUpdateDisplay();
	}

	protected override void DoGetLiveData(IViewItemLiveDataSource dataSource, ViewItemSetting model, ResultViewUserSelectionState selection)
	{
		var resultDescription = EffectiveResultDescription;
		var polarViewItemLiveDataSource = (IPolarViewItemLiveDataSource)dataSource;
		// Without an effective result description there is nothing to ask for, so the live data
		// becomes null.
		_data = resultDescription != null ? polarViewItemLiveDataSource.GetNewestPolarViewItemData(InstanceId, resultDescription.ResultID) : null;
	}

	protected override void DoGetHistoricalData(object dataSource, Guid requestId, ViewItemSetting model, ResultViewUserSelectionState selection)
	{
		var resultDescription = EffectiveResultDescription;
		var measurementPoint = selection.CurrentMeasurementPoint.GetValueOrDefault();
		var polarViewItemDataSource = (IPolarViewItemDataSource)dataSource;
		// A preview data source is queried even without a result description, using Guid.Empty as
		// the result id. A measurement point with no index is requested at index 1. The cast
		// throws if the source is not an IPolarViewItemDataSource.
		_data = resultDescription == null && !HasPreviewDataSource ? null : polarViewItemDataSource.GetPolarViewItemData(resultDescription?.ResultID ?? Guid.Empty, measurementPoint.RunId, measurementPoint.UnitId, measurementPoint.UnitCreateTime, measurementPoint.Index ?? 1);
	}

	protected override void DoUpdateDisplay()
	{
		UpdateChart(_data);
	}

	protected override void UpdateOptionVisibility(ViewItemSettingBase settings, CALREFEN.Common.IProperty option)
	{
		var polarViewItemSettings = (PolarViewItemSettings)settings;

		// Only the title font size option is affected: it is shown while a title exists and its
		// mode is not None.
		if (option.Name == "Polar." + "TitleFontSize")
			option.IsVisible = polarViewItemSettings.Title != null && polarViewItemSettings.Title.ChartTitleMode != ChartTitleMode.None;
	}

	protected override void OnEffectiveResultDescriptionsChanged()
	{
		var resultTypeExtendedInfo = EffectiveResultDescription?.ResultTypeExtendedInfo as ResultTypeComplexExtendedInfo;
		// The axis labels come from the real and imaginary labels of a complex result type; any
		// other result type clears both labels.
		Chart.XAxisLabel = resultTypeExtendedInfo == null ? null : new LazyLocalizationString(resultTypeExtendedInfo.RealLabel);
		Chart.YAxisLabel = resultTypeExtendedInfo == null ? null : new LazyLocalizationString(resultTypeExtendedInfo.ImaginaryLabel);
	}

	protected override void OnOptionChanged(ViewItemSettingBase settings, ViewItemOptionOnChange onChange, string propertyName = null)
	{
		PolarViewItemSettings polarViewItemSettings = (PolarViewItemSettings)Model.Settings;

		Chart.Title.Text = this.ComputeTitle(polarViewItemSettings.Title);
		Chart.XAxisScale = polarViewItemSettings.XAxisScale;
		Chart.YAxisScale = polarViewItemSettings.YAxisScale;
		// Decimals becomes a standard numeric format, for example 3 gives "N3"; Invariant keeps
		// the format string independent of culture.
		Chart.AxisNumberFormat = FormattableString.Invariant($"N{polarViewItemSettings.Decimals}");
		Chart.Theme.LoadLocalValuesFromSerializedDictionary(polarViewItemSettings.ThemeOverrides, true);

		// In-process, the chart is redrawn at once from the stored data, so new options show
		// without a refetch; with a preview data source this redraw is skipped.
		if (UserInterface.IsInProcess && !HasPreviewDataSource)
			UpdateChart(_data);

		base.OnOptionChanged(settings, onChange, propertyName);
	}

	#endregion
}
