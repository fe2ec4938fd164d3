using System.ComponentModel;
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep
{
	/// <summary>
	/// Tree entry of one measurement window; its sub-items are the window's views and add-view
	/// placeholders.
	/// </summary>
	public class ViewTreeWindowItemViewModel : ViewTreeItemViewModelBase, IModelChangeListeningViewModel
	{
		// Properties
		public WindowSetting Window { get; private set; }

		// Constructors
		public ViewTreeWindowItemViewModel(WindowSetting window)
		{
			Window = window;
			Header = new LazyLocalizationString(window.Name);
			Icon = "WindowIcon";
			SubItems = new UIObservableCollection<ViewTreeItemViewModelBase>();
			Details = new ViewTreeWindowItemDetailsViewModel(this);

			// The handler must be removed with DetachFromModel, or the window keeps this item alive.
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
			if (e.PropertyName == nameof(WindowSetting.Name))
				Header = new LazyLocalizationString(Window.Name);
		}

		/// <summary>
		/// A tree shows its own window; the main window's tree also shows every other window that is
		/// not open in an additional measurement window of its own.
		/// </summary>
		public void UpdateVisibility()
		{
			var tree = Tree;
			IsVisible = tree == null
			            || ReferenceEquals(Window, tree.Window)
			            || (tree.Window.IsMainWindow && tree.WindowManager?.IsOpen(Window) != true);
		}
	}
}
