/*
 * Edits a SelectorTimeRange property by pairing a mode selection with optional custom start and
 * end times. Changing CustomStart, CustomEnd or the selected mode builds a new SelectorTimeRange
 * from the selected mode and the two cached dates, then writes it back as Value. OnUpdate works
 * the other way: it reloads the cached dates, the mode selection and IsCustomMode from the stored
 * value.
 */
using System;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class SelectorTimeRangePropertyViewModel : MultiModePropertyViewModel<SelectorTimeRangeMode> {
	/// <summary>
	/// Cached custom bounds. They are read back from the stored range in OnUpdate and passed into
	/// every range that UpdateSelectorTimeRange builds.
	/// </summary>
	private DateTime? _customStart;
	private DateTime? _customEnd;
	/// <summary>
	/// Only OnUpdate sets this, and only from the stored mode, so it follows Value rather than the
	/// live selection.
	/// </summary>
	private bool _isCustomMode;
	
	public SelectorTimeRange SelectorTimeRange {
		get => (SelectorTimeRange) Value;
		set => Value = value;
	}
	
	private void UpdateSelectorTimeRange() {
		// When no mode is selected, this falls back to All. The custom start and end are
		// written even when the mode is not Custom, so they survive switching modes.
		SelectorTimeRange = new SelectorTimeRange(Mode.SelectedValue ?? SelectorTimeRangeMode.All, _customStart, _customEnd);
	}
	
	public DateTime? CustomStart {
		get => _customStart;
		set {
			// Skips the rebuild when a binding writes back the same date.
			if (value == _customStart) return;
			_customStart = value;
			OnPropertyChanged(nameof(CustomStart));
			UpdateSelectorTimeRange();
		}
	}
	
	public DateTime? CustomEnd {
		get => _customEnd;
		set {
			if (value == _customEnd) return;
			_customEnd = value;
			OnPropertyChanged(nameof(CustomEnd));
			UpdateSelectorTimeRange();
		}
	}
	
	public bool IsCustomMode {
		get => _isCustomMode;
		set {
			if (value == _isCustomMode) return;
			_isCustomMode = value;
			OnPropertyChanged(nameof(IsCustomMode));
		}
	}
	
	/// <summary>
	/// The selector starts on the mode held in the current stored range.
	/// </summary>
	public SelectorTimeRangePropertyViewModel(IProperty model) : base(model, true) {
		InitMode(SelectorTimeRange.SelectorTimeRangeMode);
	}

	protected override void OnModeSelectedValueChanged(object? sender, EventArgs e) {
		UpdateSelectorTimeRange();
	}
	
	protected override void OnUpdate() {
		// The fields are assigned directly, not through the properties, so that refreshing from
		// Value does not call UpdateSelectorTimeRange and write the value straight back.
		if (_customStart != SelectorTimeRange.CustomStart) {
			_customStart = SelectorTimeRange.CustomStart;
			OnPropertyChanged(nameof(CustomStart));
		}
		if (_customEnd != SelectorTimeRange.CustomEnd) {
			_customEnd = SelectorTimeRange.CustomEnd;
			OnPropertyChanged(nameof(CustomEnd));
		}

		Mode.SelectedValue = SelectorTimeRange.SelectorTimeRangeMode;
		IsCustomMode = SelectorTimeRange.SelectorTimeRangeMode == SelectorTimeRangeMode.Custom;
	}

	/// <summary>
	/// Also notifies the typed SelectorTimeRange view, so that bindings to it refresh.
	/// </summary>
	protected override void OnValueChanged() {
		OnPropertyChanged(nameof(SelectorTimeRange));
	}
}
