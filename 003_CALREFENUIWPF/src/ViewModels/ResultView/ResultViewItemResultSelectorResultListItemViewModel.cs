/*
 * Extends a result list entry with state for a details display: the loaded details data, a flag
 * while they load, and an optional cursor position. Each setter returns early when the value is
 * unchanged. Otherwise it raises a change notification named after the property, so bound views
 * update only on real changes.
 */
using CALREFEN.Math;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.WPF.Units;
using CALREFEN.Platform.Windows.Toolkit.Product;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.Toolkit.Utilities;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Converters;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.ViewItems.Controls;

namespace CALREFEN.UI.WPF.ViewModels.ResultView;

/// <summary>
/// ViewModel for a single selectable result displayed within the <see cref="ResultViewItemResultSelectorViewModel"/>.
/// </summary>
public class ResultViewItemResultSelectorResultListItemViewModel : ResultListResultItemViewModel
{
	private ResultSelectorViewItemResultDetailsData _details;
	private bool _loadingDetails;
	/// <summary>
	/// Null means no cursor position is set.
	/// </summary>
	private double? _cursorPosition;

	public ResultViewItemResultSelectorResultListItemViewModel(ResultDescription model)
		: base(model)
	{
	}

	public ResultSelectorViewItemResultDetailsData Details
	{
		get => _details;
		set
		{
			if (value == _details)
				return;

			_details = value;
			OnPropertyChanged((nameof(Details)));
		}
	}

	public bool LoadingDetails
	{
		get => _loadingDetails;
		set
		{
			if (value == _loadingDetails) return;

			_loadingDetails = value;
			this.OnPropertyChanged(nameof(LoadingDetails));
		}
	}

	public double? CursorPosition
	{
		get => _cursorPosition;
		set
		{
			if (value == _cursorPosition) return;

			_cursorPosition = value;
			this.OnPropertyChanged(nameof(CursorPosition));
		}
	}
}
