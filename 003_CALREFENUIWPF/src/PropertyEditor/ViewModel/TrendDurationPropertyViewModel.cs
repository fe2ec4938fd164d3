/*
 * Edits a TrendDuration value that limits a trend by value count, by time or by plate count.
 * Unlike the clustering editor, each setter builds a fresh TrendDuration from the selected mode
 * and all three cached parameters, not from a clone. This means every cached field must hold the
 * current value, and OnUpdate loads all of them from the stored value. Three details classes give
 * each mode a short summary text.
 */
using System;
using System.Globalization;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.LocalizationHelper;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class TrendDurationModeCountDetailsViewModel : MultiModePropertyModeDetailsViewModelBase<TrendDurationMode, TrendDurationPropertyViewModel>, IMultiModePropertyModeDetailsCustomShortTextProvider {
	/// <summary>
	/// Gives text such as "50 points", taken from FixedValueCount.
	/// </summary>
	public object? ValueAsShortText => new LocalizableText("{0} points", Property.FixedValueCount);
}

public class TrendDurationModeTimeDetailsViewModel : MultiModePropertyModeDetailsViewModelBase<TrendDurationMode, TrendDurationPropertyViewModel>, IMultiModePropertyModeDetailsCustomShortTextProvider {
	/// <summary>
	/// Converts the stored TrendDuration to a TimeSpan for display.
	/// </summary>
	public object? ValueAsShortText => new LocalizableText(false, "{0}", Property.TrendDuration.ToTimeSpan());
}

public class TrendDurationModePlateCountDetailsViewModel : MultiModePropertyModeDetailsViewModelBase<TrendDurationMode, TrendDurationPropertyViewModel>, IMultiModePropertyModeDetailsCustomShortTextProvider {
	/// <summary>
	/// Gives text such as "3 plates", taken from FixedPlateCount.
	/// </summary>
	public object? ValueAsShortText => new LocalizableText("{0} plates", Property.FixedPlateCount);
}

public class TrendDurationPropertyViewModel : MultiModePropertyViewModel<TrendDurationMode> {
	private string? _fixedValueMinString;
	private long _fixedValueMs;
	private bool _isTimeMode;
	private int _fixedValueCount;
	private int _fixedPlateCount;
	private bool _isCountMode;
	
	public TrendDuration TrendDuration {
		get => (TrendDuration) Value;
		set => Value = value;
	}
	
	public string? FixedValueMinString {
		get => _fixedValueMinString;
		set {
			var v = value.ToDoubleAdvanced(null, NumberStyles.Any);
			if (v == null) return;
			if (v < 0) v = -v;
			// The minutes are made positive and converted to milliseconds. FixedValueMs then
			// clamps the result.
			FixedValueMs = (long) TimeSpan.FromMinutes(v.Value).TotalMilliseconds;
			// Truncating to whole minutes means "1.9" is stored as 114000 ms but shown as "1".
			_fixedValueMinString = (FixedValueMs / 60000L).ToString(CultureInfo.CurrentCulture);
			OnPropertyChanged(nameof(FixedValueMinString));
		}
	}
	
	public long FixedValueMs {
		get => _fixedValueMs;
		set {
			if (value == _fixedValueMs) return;
			// The minimum is one minute, 60000 ms. The second check skips input that clamps to the
			// current value.
			var v = System.Math.Max(60000L, System.Math.Min(60L * 60 * 24 * 365 * 100, value));
			if (v == _fixedValueMs) return;
			_fixedValueMs = v;
			OnPropertyChanged(nameof(FixedValueMs));
			// The current mode is carried over, so editing a parameter never switches the mode.
			TrendDuration = new TrendDuration(Mode.SelectedValue.GetValueOrDefault(), _fixedValueMs, _fixedValueCount, _fixedPlateCount);
		}
	}
	
	public bool IsTimeMode {
		get => _isTimeMode;
		set {
			if (value == _isTimeMode) return;
			_isTimeMode = value;
			OnPropertyChanged(nameof(IsTimeMode));
		}
	}
	
	public int FixedValueCount {
		get => _fixedValueCount;
		set {
			if (value == _fixedValueCount) return;
			// The count is clamped to 10..100000, so 5 becomes 10.
			var v = System.Math.Max(10, System.Math.Min(100000, value));
			if (v == _fixedValueCount) return;
			_fixedValueCount = v;
			OnPropertyChanged(nameof(FixedValueCount));
			TrendDuration = new TrendDuration(Mode.SelectedValue.GetValueOrDefault(), _fixedValueMs, _fixedValueCount, _fixedPlateCount);
		}
	}
	
	public int FixedPlateCount {
		get => _fixedPlateCount;
		set {
			if (value == _fixedPlateCount) return;
			// The plate count is clamped to 1..1000.
			var v = System.Math.Max(1, System.Math.Min(1000, value));
			if (v == _fixedPlateCount) return;
			_fixedPlateCount = v;
			OnPropertyChanged(nameof(FixedPlateCount));
			TrendDuration = new TrendDuration(Mode.SelectedValue.GetValueOrDefault(), _fixedValueMs, _fixedValueCount, _fixedPlateCount);
		}
	}
	
	public bool IsCountMode {
		get => _isCountMode;
		set {
			if (value == _isCountMode) return;
			_isCountMode = value;
			OnPropertyChanged(nameof(IsCountMode));
		}
	}

	public TrendDurationPropertyViewModel(IProperty model) : base(model, true) {
		InitMode(TrendDuration.TrendDurationMode);
		this.SetModeDetails(TrendDurationMode.Count, new TrendDurationModeCountDetailsViewModel());
		this.SetModeDetails(TrendDurationMode.Time, new TrendDurationModeTimeDetailsViewModel());
		this.SetModeDetails(TrendDurationMode.PlateCount, new TrendDurationModePlateCountDetailsViewModel());
	}
	
	protected override void OnModeSelectedValueChanged(object? sender, EventArgs e) {
		// Only the mode changes here; the cached parameters are kept as they are.
		TrendDuration = new TrendDuration(Mode.SelectedValue.GetValueOrDefault(), _fixedValueMs, _fixedValueCount, _fixedPlateCount);
	}
	
	protected override void OnUpdate() {
		if (_fixedValueCount != TrendDuration.FixedValueCount) {
			_fixedValueCount = TrendDuration.FixedValueCount;
			OnPropertyChanged(nameof(FixedValueCount));
		}
		if (_fixedPlateCount != TrendDuration.FixedPlateCount) {
			_fixedPlateCount = TrendDuration.FixedPlateCount;
			OnPropertyChanged(nameof(FixedPlateCount));
		}
		if (_fixedValueMs != TrendDuration.FixedValueMs) {
			_fixedValueMs = TrendDuration.FixedValueMs;
			OnPropertyChanged(nameof(FixedValueMs));
		}
		// The minutes text is re-derived from the milliseconds, so it always matches the stored
		// value in whole minutes.
		var fixedValueMinString = (FixedValueMs / 60000L).ToString(CultureInfo.CurrentCulture);
		if (_fixedValueMinString != fixedValueMinString) {
			_fixedValueMinString = fixedValueMinString;
			OnPropertyChanged(nameof(FixedValueMinString));
		}

		Mode.SelectedValue = TrendDuration.TrendDurationMode;
		IsTimeMode = TrendDuration.TrendDurationMode == TrendDurationMode.Time;
		// In PlateCount mode, both IsTimeMode and IsCountMode are false.
		IsCountMode = TrendDuration.TrendDurationMode == TrendDurationMode.Count;
	}
	
	protected override void OnValueChanged() {
		OnPropertyChanged(nameof(TrendDuration));
	}
}
