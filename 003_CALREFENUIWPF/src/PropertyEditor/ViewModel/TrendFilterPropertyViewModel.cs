/*
 * Edits a TrendFilter that picks trend points either by index or by tag. The PointIndices and
 * PointTags setters and any mode change build a new TrendFilter from the selected mode and both
 * cached arrays. OnUpdate loads the arrays and the mode from the stored value through those same
 * setters, so the _inOnUpdate flag stops UpdateTrendFilter from running meanwhile. Without it, the
 * value would be rewritten while it is still being read.
 */
using System;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class TrendFilterModePointIndexDetailsViewModel : MultiModePropertyModeDetailsViewModelBase<TrendFilterMode, TrendFilterPropertyViewModel> {}

public class TrendFilterModePointTagDetailsViewModel : MultiModePropertyModeDetailsViewModelBase<TrendFilterMode, TrendFilterPropertyViewModel> {}
	
public class TrendFilterPropertyViewModel : MultiModePropertyViewModel<TrendFilterMode> {
	/// <summary>
	/// This flag is true only while OnUpdate runs.
	/// </summary>
	private bool _inOnUpdate;
	private int[]? _pointIndices;
	private string[]? _pointTags;
	
	public TrendFilter TrendFilter {
		get => (TrendFilter) Value;
		set => Value = value;
	}
	
	/// <summary>
	/// Both arrays are always passed in, whichever mode is selected.
	/// </summary>
	private void UpdateTrendFilter() {
		if (!_inOnUpdate)
			TrendFilter = new TrendFilter(Mode.SelectedValue.GetValueOrDefault(), _pointIndices, _pointTags);
	}
	
	public int[]? PointIndices {
		get => _pointIndices;
		set {
			// Arrays are compared by content, so a new array with the same elements does nothing.
			// A change between null and non-null counts as a change.
			if (value == _pointIndices || (value != null && _pointIndices != null && value.SequenceEqual(_pointIndices))) return;
			_pointIndices = value;
			OnPropertyChanged(nameof(PointIndices));
			UpdateTrendFilter();
		}
	}
	
	public string[]? PointTags {
		get => _pointTags;
		set {
			if (value == _pointTags || (value != null && _pointTags != null && value.SequenceEqual(_pointTags))) return;
			_pointTags = value;
			OnPropertyChanged(nameof(PointTags));
			UpdateTrendFilter();
		}
	}
	
	public TrendFilterPropertyViewModel(IProperty model) : base(model, true) {
		InitMode(TrendFilter.TrendFilterMode);
		// The details classes add no members of their own. They are registered only to give each
		// mode an entry.
		this.SetModeDetails(TrendFilterMode.PointIndex, new TrendFilterModePointIndexDetailsViewModel());
		this.SetModeDetails(TrendFilterMode.PointTag, new TrendFilterModePointTagDetailsViewModel());
	}

	protected override void OnModeSelectedValueChanged(object? sender, EventArgs e) {
		UpdateTrendFilter();
	}
	
	protected override void OnUpdate() {
		_inOnUpdate = true;
		PointIndices = TrendFilter.PointIndices;
		PointTags = TrendFilter.PointTags;

		// The mode is set while the flag is still true, so that selection change does not write
		// Value back.
		Mode.SelectedValue = TrendFilter.TrendFilterMode;
		_inOnUpdate = false;
	}
	
	protected override void OnValueChanged() {
		OnPropertyChanged(nameof(TrendFilter));
	}
}
