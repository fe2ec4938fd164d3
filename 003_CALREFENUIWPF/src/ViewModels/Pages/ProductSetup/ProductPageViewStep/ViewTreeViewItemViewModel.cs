/*
 * Tree entry for one view: its header mirrors the view's name, and its details are a
 * ViewTreeViewItemDetailsViewModel holding the editor. It subscribes to the view's PropertyChanged
 * on construction, and DetachFromModel removes that handler.
 */
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.ViewModels.ResultView;
using System.ComponentModel;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep
{
	public class ViewTreeViewItemViewModel : ViewTreeItemViewModelBase, IModelChangeListeningViewModel
	{
		// Properties
		public ViewSetting View { get; private set; }
		/// <summary>
		/// The cast throws if Details has been replaced by a model of another type.
		/// </summary>
		public ResultViewEditorViewModel Editor => ((ViewTreeViewItemDetailsViewModel)Details).Editor;

		// Constructors
		public ViewTreeViewItemViewModel(ViewSetting view, ViewTreeViewModel tree)
		{
			View = view;
			UpdateHeader();
			Icon = view.IsHistorical ? "HistoricalViewIcon" : "LiveViewIcon";
			Details = new ViewTreeViewItemDetailsViewModel(this, tree);

			AttachToModel();
		}

		void UpdateHeader()
		{
			Header = new LazyLocalizationString(View.Name);
		}

		public void AttachToModel()
		{
			View.PropertyChanged += OnViewPropertyChanged;
		}

		public void DetachFromModel()
		{
			View.PropertyChanged -= OnViewPropertyChanged;
		}

		void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(ViewSetting.Name):
					UpdateHeader();
					// Only the selected entry refreshes the tree's views popup header on a rename.
					if (IsSelected)
					{
						Tree.UpdateViewsPopupHeader();
					}
					break;
			}
		}
	}
}
