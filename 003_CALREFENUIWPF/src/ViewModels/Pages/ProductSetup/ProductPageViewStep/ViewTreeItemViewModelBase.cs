/*
 * Shared bindable state for entries of the view tree: header, icon, detail model, and template and
 * visibility flags. Each setter returns early when the value is unchanged, so PropertyChanged
 * fires only on a real change.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep
{
	public abstract class ViewTreeItemViewModelBase : TreeItemWithModelCheckResultViewModelBase<ViewTreeViewModel, ViewTreeItemViewModelBase>
	{
		// Properties
		public LazyLocalizationString Header
		{
			get { return _header; }
			set
			{
				if (value == _header)
				{
					return;
				}

				_header = value;
				OnPropertyChanged();
			}
		}

		// Fields
		LazyLocalizationString _header;

		public string Icon
		{
			get { return _icon; }
			set
			{
				if (value == _icon)
				{
					return;
				}

				_icon = value;
				OnPropertyChanged();
			}
		}

		string _icon;

		public ViewModelBase Details
		{
			get { return _details; }
			set
			{
				if (value == _details)
				{
					return;
				}

				_details = value;
				OnPropertyChanged();
			}
		}

		ViewModelBase _details;

		/// <summary>
		/// Set to true by ViewTreeAddViewItemViewModel, which marks those entries apart from
		/// entries that hold a view.
		/// </summary>
		public bool IsTemplate
		{
			get { return _isTemplate; }
			set
			{
				if (value == _isTemplate)
				{
					return;
				}

				_isTemplate = value;
				OnPropertyChanged();
			}
		}

		bool _isTemplate;

		public bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				if (value == _isVisible)
				{
					return;
				}

				_isVisible = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Entries start visible and are hidden only by an explicit false.
		/// </summary>
		bool _isVisible = true;

		// Constructors
		protected ViewTreeItemViewModelBase()
		{
		}
	}
}
