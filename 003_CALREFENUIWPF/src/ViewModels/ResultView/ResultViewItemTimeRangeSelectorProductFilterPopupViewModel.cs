/*
 * Shows a popup that lists the products found in the parent's visible time range, with an "All"
 * entry first, and passes the product the user picks to the parent's view as a filter before
 * closing. Opening the popup calls RequestUpdate. RequestUpdate either starts DoUpdate on a
 * background task or, if a pass is already running, flags a rerun and cancels the data-source
 * request that is in flight. DoUpdate reads the current selection and visible range, queries the
 * data source and replaces the list items on the app thread. Its finally block then starts the
 * rerun or clears the busy flag, under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CALREFEN.UI.WPF.Base;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.Babel;
using CALREFEN.Math;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
	public class ResultViewItemTimeRangeSelectorProductFilterPopupViewModel : PopupViewModelBase
	{
		public ResultViewItemTimeRangeSelectorViewModel Parent { get; private set; }
		public SimpleListBoxViewModel Products { get; private set; }

		private bool _isUpdatingProducts;
		public bool IsUpdatingProducts
		{
			get { return _isUpdatingProducts; }
			set
			{
				if (value == _isUpdatingProducts)
					return;
				
				_isUpdatingProducts = value;
				OnPropertyChanged(nameof(IsUpdatingProducts));
			}
		}

		private readonly object _updateLock = new object();
		private Guid _requestId;
		private bool _needsAnotherUpdate;

		/// <summary>
		/// This entry is placed first in the list, and picking it clears the product filter because
		/// the view then receives null.
		/// </summary>
		public static readonly SlimProductDescription AllProductsDescription = 
			new SlimProductDescription(null, "All".ToLocalizableText());

		#region Constructors

		public ResultViewItemTimeRangeSelectorProductFilterPopupViewModel(ResultViewItemTimeRangeSelectorViewModel parent)
		{
			Parent = parent;

			Products = new SimpleListBoxViewModel();
			Products.SelectedItemChanged += OnProductsSelectedItemChanged;
		}

		#endregion

		#region Base class overrides

		protected override bool OnOpen()
		{
			RequestUpdate();
			return true;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// A null selection is ignored. "All" sends null to the view, any other product sends a
		/// list holding only that product, and the popup closes after either.
		/// </summary>
		private void OnProductsSelectedItemChanged(object sender, EventArgs e)
		{
			var change = Products.SelectedItem;
			if(change == null)
				return;

			var newSelectedProduct = (SlimProductDescription) change.Value;

			var view = Parent.View;
			view?.SetSelectedProducts(
				this,
				newSelectedProduct == AllProductsDescription
					? null
					: new List<SlimProductDescription> {newSelectedProduct});

			Close();
		}

		private void RequestUpdate()
		{
			lock (_updateLock)
			{
				// Only one pass runs at a time. A later request marks that another pass is needed
				// and cancels the current request so that the pass can start sooner.
				if (IsUpdatingProducts)
				{
					_needsAnotherUpdate = true;

					var source = Parent.DataSource as IProductSelectorViewItemDataSource;
					source?.CancelRequest(_requestId);
				}
				else
				{
					Task.Factory.StartNew(DoUpdate);
				}
			}
		}

		private void DoUpdate()
		{
			try
			{
				lock (_updateLock)
				{
					// Each pass gets a new id, so a cancel sent by RequestUpdate reaches only the
					// request of this pass.
					_requestId = Guid.NewGuid();
					IsUpdatingProducts = true;
				}
				var selectedProducts = Parent.View?.GetSelectedProducts();
				// The name of the first selected product is kept so the rebuilt list can select it
				// again. With a null or empty selection, the "All" entry is selected instead.
				var selectedProductName = selectedProducts != null && selectedProducts.Any()
					? selectedProducts.First().Name
					: AllProductsDescription.Name;

				// If the parent's visible range is not a SciChart DateRange, a default
				// DateTimeRange is queried.
				var visibleTimeRangeAsDataRange = Parent.VisibleXRangeLimit as Abt.Controls.SciChart.DateRange;
				var visibleTimeRange = visibleTimeRangeAsDataRange == null
					? new DateTimeRange()
					: new DateTimeRange(visibleTimeRangeAsDataRange.Min, visibleTimeRangeAsDataRange.Max);

				var source = Parent.DataSource as IProductSelectorViewItemDataSource;
				// The fetch is skipped when a newer request has already arrived, because the
				// finally block will run the pass again.
				if(source != null && !_needsAnotherUpdate)
				{
					var productSelectorViewItemData = source.GetProductSelectorViewItemData(
						_requestId, visibleTimeRange, 10000);
					
					if(productSelectorViewItemData != null)
					{
						var newItems = new UIObservableCollection<SimpleListBoxItemViewModel> {
							new SimpleListBoxItemViewModel {
								Header = new LazyLocalizationString(AllProductsDescription.Name),
								Value = AllProductsDescription}
						};

						foreach(var product in productSelectorViewItemData.Products)
						{
							newItems.Add(new SimpleListBoxItemViewModel {
								Header = new LazyLocalizationString(product.Name),
								Value = product});
						}

						ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
						{
							// The handler is detached while the items and selection are replaced,
							// so that restoring the selection neither pushes a filter to the view
							// nor closes the popup.
							Products.SelectedItemChanged -= OnProductsSelectedItemChanged;
							Products.Items = newItems;
							Products.SelectedItem = newItems.FirstOrDefault(
								x => ((SlimProductDescription) x.Value).Name == selectedProductName);
							Products.SelectedItemChanged += OnProductsSelectedItemChanged;
						});
					}
				}
			}
			finally
			{
				lock (_updateLock)
				{
					// If a request came in during this pass, the pass runs again and
					// IsUpdatingProducts stays true in between.
					if (_needsAnotherUpdate)
					{
						_needsAnotherUpdate = false;
						Task.Factory.StartNew(DoUpdate);
					}
					else
					{
						IsUpdatingProducts = false;
					}
				}
			}
		}

		#endregion
	}
}
