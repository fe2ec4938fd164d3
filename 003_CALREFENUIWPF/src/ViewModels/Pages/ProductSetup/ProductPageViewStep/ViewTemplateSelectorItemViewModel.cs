/*
 * Presents one view template as a selectable tile, with its definition name as the label, a
 * decoded preview image and commands that delegate clicking, renaming and deleting back to the
 * parent selector. Rename and delete are disabled for built-in templates.
 */
using System.Windows.Media.Imaging;
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;

#nullable enable

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep {
	public class ViewTemplateSelectorItemViewModel : ViewModelBase {
		public ViewTemplateSelectorViewModel Parent { get; private set; }
		public ViewTemplate Model { get; private set; }

		private LazyLocalizationString _name;
		public LazyLocalizationString Name {
			get => _name;
			set {
				if (value == _name) return;
				_name = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		private BitmapSource? _preview;
		public BitmapSource? Preview {
			get => _preview;
			set {
				if (value == _preview) return;
				_preview = value;
				OnPropertyChanged(nameof(Preview));
			}
		}

		public RelayCommand ClickCommand { get; private set; }
		public RelayCommand RenameCommand { get; private set; }
		public RelayCommand DeleteCommand { get; private set; }

		/// <summary>
		/// Prefixes "0" for built-in and "1" for user templates, so "Grid" sorts as "0Grid" or
		/// "1Grid" and all built-ins come first, each group ordered by name.
		/// </summary>
		public string SortKey => (Model.IsBuiltIn ? "0" : "1") + Model.Definition.Name;

		public ViewTemplateSelectorItemViewModel(ViewTemplateSelectorViewModel parent, ViewTemplate model) {
			Parent = parent;
			Model = model;
			Name = new LazyLocalizationString(model.Definition.Name);
			if (model.Preview != null) {
				// Only the first frame is used; freezing makes the bitmap unmodifiable and usable
				// from other threads.
				_preview = BitmapDecoder.Create(Model.Preview.GetStream(), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
				_preview.Freeze();
			}
			ClickCommand = new RelayCommand(() => Parent.AddView(Model));
			RenameCommand = new RelayCommand(() => Parent.Rename(this),() => !Model.IsBuiltIn);
			DeleteCommand = new RelayCommand(() => Parent.Delete(this),() => !Model.IsBuiltIn);
		}
	}
}
