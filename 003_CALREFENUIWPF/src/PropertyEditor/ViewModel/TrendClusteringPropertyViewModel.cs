/*
 * Edits a TrendClustering value that groups trend points by count, time or length, with one
 * selected mode and one parameter per mode. Each parameter setter clamps the input and caches it.
 * It then clones the current TrendClustering, changes that one field and writes the clone back as
 * Value, so the object already in Value is never changed in place. OnUpdate mirrors the stored
 * value into the cached fields, the mode selection and the three mode flags. Three details classes
 * give each mode a short summary text.
 */
using System;
using System.Globalization;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Math;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.LocalizationHelper;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class TrendClusteringModeCountDetailsViewModel : MultiModePropertyModeDetailsViewModelBase<TrendClusteringMode, TrendClusteringPropertyViewModel>, IMultiModePropertyModeDetailsCustomShortTextProvider {
	/// <summary>
	/// Gives text such as "5 points", taken from the editor's cached Count.
	/// </summary>
	public object? ValueAsShortText => new LocalizableText("{0} points", Property.Count);
}

public class TrendClusteringModeTimeDetailsViewModel : MultiModePropertyModeDetailsViewModelBase<TrendClusteringMode, TrendClusteringPropertyViewModel>, IMultiModePropertyModeDetailsCustomShortTextProvider {
	/// <summary>
	/// Shows the duration as a TimeSpan: 90000 ms reads as 00:01:30.
	/// </summary>
	public object? ValueAsShortText => new LocalizableText(false, "{0}", TimeSpan.FromMilliseconds(Property.DurationMs));
}

public class TrendClusteringModeLengthDetailsViewModel : MultiModePropertyModeDetailsViewModelBase<TrendClusteringMode, TrendClusteringPropertyViewModel>, IMultiModePropertyModeDetailsCustomShortTextProvider {
	public object? ValueAsShortText => new LocalizableText(false, "{0}", Property.Length);
}

public class TrendClusteringPropertyViewModel : MultiModePropertyViewModel<TrendClusteringMode> {
	private bool _isCountMode;
	private int _count;
	private bool _isTimeMode;
	private string? _durationMinString;
	private long _durationMs;
	private bool _isLengthMode;
	private Length _length;
	
	public TrendClustering TrendClustering {
		get => (TrendClustering) Value;
		set => Value = value;
	}
	
	public bool IsCountMode {
		get => _isCountMode;
		set {
			if (value == _isCountMode) return;
			_isCountMode = value;
			OnPropertyChanged(nameof(IsCountMode));
		}
	}
	
	public int Count {
		get => _count;
		set {
			if (value == _count) return;
			// The value is clamped to 1..10000. The second check catches input that clamps to the
			// current value, such as 20000 when Count is already 10000.
			var v = System.Math.Max(1, System.Math.Min(10000, value));
			if (v == _count) return;
			_count = v;
			OnPropertyChanged(nameof(Count));
			var tc = TrendClustering.Clone();
			tc.Count = _count;
			TrendClustering = tc;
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
	
	public string? DurationMinString {
		get => _durationMinString;
		set {
			// Input is read as minutes. Text that does not parse is ignored and the old text
			// stays. A negative number is made positive.
			var v = value.ToDoubleAdvanced(null, NumberStyles.Any);
			if (v == null) return;
			if (v < 0) v = -v;
			DurationMs = (long) TimeSpan.FromMinutes(v.Value).TotalMilliseconds;
			// The text is rebuilt from the clamped milliseconds as whole minutes. For example,
			// "2.5" gives 150000 ms and then "2", while "0.2" gives 12000 ms, which is raised to
			// 60000 and shown as "1".
			_durationMinString = (DurationMs / 60000L).ToString(CultureInfo.CurrentCulture);
			OnPropertyChanged(nameof(DurationMinString));
		}
	}
	
	public long DurationMs {
		get => _durationMs;
		set {
			if (value == _durationMs) return;
			// The lower bound of 60000 ms is one minute, so no duration below one minute is
			// stored.
			var v = System.Math.Max(60000L, System.Math.Min(60L * 60 * 24 * 365 * 100, value));
			if (v == _durationMs) return;
			_durationMs = v;
			OnPropertyChanged(nameof(DurationMs));
			var tc = TrendClustering.Clone();
			tc.DurationMs = _durationMs;
			TrendClustering = tc;
		}
	}
	
	public bool IsLengthMode {
		get => _isLengthMode;
		set {
			if (value == _isLengthMode) return;
			_isLengthMode = value;
			OnPropertyChanged(nameof(IsLengthMode));
		}
	}
	
	public Length Length {
		get => _length;
		set {
			if (value == _length) return;
			// The value is clamped in meters, from 0.001 to 100000, then converted back to the
			// caller's unit, so 200 km becomes 100 km.
			var v = new Length(System.Math.Max(0.001, System.Math.Min(100000, value.SiValue)), LengthUnit.Meter).ConvertTo(value.Unit);
			if (v == _length) return;
			_length = v;
			OnPropertyChanged(nameof(Length));
			var tc = TrendClustering.Clone();
			tc.Length = _length;
			TrendClustering = tc;
		}
	}
	
	public TrendClusteringPropertyViewModel(IProperty model) : base(model, true) {
		InitMode(TrendClustering.TrendClusteringMode);
		// The details are attached after InitMode has set up the mode list from the stored mode.
		this.SetModeDetails(TrendClusteringMode.Count, new TrendClusteringModeCountDetailsViewModel());
		this.SetModeDetails(TrendClusteringMode.Time, new TrendClusteringModeTimeDetailsViewModel());
		this.SetModeDetails(TrendClusteringMode.Length, new TrendClusteringModeLengthDetailsViewModel());
	}

	protected override void OnModeSelectedValueChanged(object? sender, EventArgs e) {
		var tc = TrendClustering.Clone();
		// When nothing is selected, the mode falls back to the enum's default value.
		tc.TrendClusteringMode = Mode.SelectedValue.GetValueOrDefault();
		TrendClustering = tc;
	}
	
	protected override void OnUpdate() {
		if (_count != TrendClustering.Count) {
			_count = TrendClustering.Count;
			OnPropertyChanged(nameof(Count));
		}
		if (_durationMs != TrendClustering.DurationMs) {
			_durationMs = TrendClustering.DurationMs;
			OnPropertyChanged(nameof(DurationMs));
		}
		// The minutes text is rebuilt even when the milliseconds did not change, so typed text
		// that is not in whole-minute form is replaced.
		var durationMinString = (DurationMs / 60000L).ToString(CultureInfo.CurrentCulture);
		if (_durationMinString != durationMinString) {
			_durationMinString = durationMinString;
			OnPropertyChanged(nameof(DurationMinString));
		}
		if (_length != TrendClustering.Length) {
			_length = TrendClustering.Length;
			OnPropertyChanged(nameof(Length));
		}

		// The mode and the flags are set after the fields, so a view switched to a mode finds its
		// parameter already current.
		Mode.SelectedValue = TrendClustering.TrendClusteringMode;
		IsCountMode = TrendClustering.TrendClusteringMode == TrendClusteringMode.Count;
		IsTimeMode = TrendClustering.TrendClusteringMode == TrendClusteringMode.Time;
		IsLengthMode = TrendClustering.TrendClusteringMode == TrendClusteringMode.Length;
	}
	
	protected override void OnValueChanged() {
		OnPropertyChanged(nameof(TrendClustering));
	}
}
