using System.ComponentModel;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep
{
	/// <summary>
	/// Details pane data for a window entry in the tree; it passes the window's change
	/// notifications on.
	/// </summary>
	public class ViewTreeWindowItemDetailsViewModel : ViewModelBase, IModelChangeListeningViewModel
	{
		// Properties
		public ViewTreeWindowItemViewModel Item { get; private set; }
		public WindowSetting Window => Item.Window;

		// Constructors
		public ViewTreeWindowItemDetailsViewModel(ViewTreeWindowItemViewModel item)
		{
			Item = item;
			// The handler must be removed with DetachFromModel, or the window keeps this pane alive.
			AttachToModel();
		}

		public void AttachToModel()
		{
			Window.PropertyChanged += OnWindowPropertyChanged;
		}

		public void DetachFromModel()
		{
			Window.PropertyChanged -= OnWindowPropertyChanged;
		}

		void OnWindowPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged(nameof(Window));
		}
	}
}
