/*
 * Provides the result list used by the result selector, built from a ResultGraph by its base
 * class. It adds a ShowDetails switch that raises a notification only when its value changes.
 */
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewItems.Controls;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
	/// <summary>
	/// ViewModel that displays the selectable list of results displayed within the <see cref="ResultViewItemResultSelectorViewModel"/>.
	/// </summary>
	public class ResultViewItemResultSelectorResultListViewModel : ResultListViewModel
	{
		private bool _showDetails;

		public ResultViewItemResultSelectorResultListViewModel(ResultGraph resultGraph)
			: base(resultGraph)
		{
		}

		public bool ShowDetails
		{
			get => _showDetails;

			set
			{
				if (value == _showDetails)
					return;

				_showDetails = value;
				this.OnPropertyChanged(nameof(ShowDetails));
			}
		}

		/// <summary>
		/// Each result becomes a selector item, which carries the details data, the loading flag
		/// and the cursor position.
		/// </summary>
		protected override ResultListResultItemViewModel CreateResultItem(ResultDescription result)
		{
			return new ResultViewItemResultSelectorResultListItemViewModel(result);
		}
	}
}
