/*
 * Provides a product picker view item. Historical data for the visible time range supplies the
 * products, which are shown grouped by category, and the user's selection is passed to the owning
 * view. A fetch builds a fresh sorted list in ProcessData, keeping the current list when the
 * products are unchanged and otherwise carrying selections over. DoUpdateDisplay then installs
 * that list through ProductList, whose setter subscribes to the list's selection event, so each
 * selection change reaches View.SetSelectedProducts. Live data is not supported.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Math;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.Platform.Windows.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Theming;
using ScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility;

namespace CALREFEN.UI.WPF.ViewModels.ResultView;

public class ResultViewItemProductSelectorProductListItemViewModel : ListItemViewModelBase<ResultViewItemProductSelectorProductListViewModel, ResultViewItemProductSelectorProductListItemViewModel>
{
	/// <summary>
	/// Header is fixed at creation, while UpdateCategory can refresh Category after a language
	/// change.
	/// </summary>
	public ResultViewItemProductSelectorProductListItemViewModel(SlimProductDescription model)
	{
		this.Model = model;

		this.SelectCommand = new RelayCommand(Select);
		this.ToggleSelectionCommand = new RelayCommand(ToggleSelection);

		UpdateCategory();
		this.Header = this.Model.Name;
	}

	public SlimProductDescription Model { get; private set; }

	public string Category { get; private set; }
	public string Header { get; private set; }

	public RelayCommand SelectCommand { get; private set; }

	public RelayCommand ToggleSelectionCommand { get; private set; }

	public void UpdateCategory()
	{
		// A null or empty category is shown under the localized "No Category" text, so all such
		// products fall into one group.
		this.Category = !string.IsNullOrEmpty(this.Model.Category) ? this.Model.Category : "No Category".Localize();
	}
}

public class ResultViewItemProductSelectorProductListViewModel : ListViewModelBase<ResultViewItemProductSelectorProductListViewModel, ResultViewItemProductSelectorProductListItemViewModel>, ILocalizableViewModel
{
	public ResultViewItemProductSelectorProductListViewModel(List<SlimProductDescription> products)
	{
		// Sorting by category, then name, keeps each category's products together and in name
		// order.
		this.Items = new UIObservableCollection<ResultViewItemProductSelectorProductListItemViewModel>(
			products
				.OrderBy(x => x.Category)
				.ThenBy(x => x.Name)
				.Select(x => new ResultViewItemProductSelectorProductListItemViewModel(x)));
	}

	/// <summary>
	/// Deselects every product; the context menu's "Clear Selection" runs it.
	/// </summary>
	public System.Windows.Input.ICommand ClearSelectionCommand => new RelayCommand(ClearSelection);


	private ListCollectionView _categorizedProducts;

	/// <summary>
	/// Built on first read and reused after that; it groups the items by their Category text.
	/// </summary>
	public ListCollectionView CategorizedProducts
	{
		get
		{
			if (_categorizedProducts == null)
			{
				_categorizedProducts = new ListCollectionView(this.Items);
				_categorizedProducts.GroupDescriptions.Add(new PropertyGroupDescription(nameof(ResultViewItemProductSelectorProductListItemViewModel.Category)));
			}

			return _categorizedProducts;
		}
	}

	/// <summary>
	/// UpdateCategory raises no change notification, so the view is refreshed here to regroup the
	/// items under the new text.
	/// </summary>
	public void Localize()
	{
		foreach (var product in this.Items)
		{
			product.UpdateCategory();
		}

		this.CategorizedProducts.Refresh();
	}
}

public class ResultViewItemProductSelectorViewModel : ResultViewItemDataSourcedResultViewModelBase
{
	#region Private Fields

	/// <summary>
	/// Theme built from the ProductSelectorViewItemSettings entries, limited to the first two when
	/// in-process.
	/// </summary>
	private readonly Theme3Base _theme;

	private ResultViewItemProductSelectorProductListViewModel _productList;
	private ProductSelectorViewItemData _data;
	private LazyLocalizationString _title;
	private ChartTitle _titleModel = new ChartTitle();
	private bool _showTitleBar;
	/// <summary>
	/// List prepared by the last fetch and waiting for DoUpdateDisplay to install it as
	/// ProductList; null after DoClear.
	/// </summary>
	private ResultViewItemProductSelectorProductListViewModel _processedProductList;
	#endregion

	#region Constructors

	public ResultViewItemProductSelectorViewModel(ResultViewItemViewModel item) : base(item)
	{
		_theme = ThemeManager2.CreateIndividualTheme(nameof(ResultViewItemProductSelectorViewModel),
			ViewItemSettingReflector.GetThemeEntries(typeof(ProductSelectorViewItemSettings), themeOverridesPropertyName: nameof(ProductSelectorViewItemSettings.ThemeOverrides))
				.Take(UserInterface.IsInProcess ? 2 : int.MaxValue));

		// Only a change of the visible time range triggers a new historical fetch.
		this.RequiredHistoricalSelection = new[] { ResultViewsEventType.VisibleTimeRangeChanged };
	}

	#endregion

	#region Properties

	public override Theme3Base Theme => _theme;

	public override object Result => null;

	/// <summary>
	/// This item shows no single result, so any value is accepted and reported as a change.
	/// </summary>
	protected override bool SetValue(object value)
	{
		return true;
	}

	public ResultViewItemProductSelectorProductListViewModel ProductList
	{
		get => _productList;
		// The handler moves from the old list to the new one, so only the shown list drives the
		// selection; the selection is pushed even when the new list is null.
		private set
		{
			if (_productList == value) return;

			if (_productList != null)
				_productList.SelectedItemsChanged -= OnProductListSelectedItemsChanged;
			_productList = value;
			this.OnPropertyChanged(nameof(ProductList));
			if (_productList != null)
				_productList.SelectedItemsChanged += OnProductListSelectedItemsChanged;

			SetSelectedProducts();
		}
	}

	private void OnProductListSelectedItemsChanged(object sender, EventArgs e)
	{
		SetSelectedProducts();
	}

	private void SetSelectedProducts()
	{
		// An empty selection is sent as null rather than as an empty list; for example, two
		// selected items send a list of their two product models.
		var selectedItems = ProductList?.SelectedItems.ToList();
		var hasSelection = selectedItems != null && selectedItems.Any();
		var selectedProducts = hasSelection ? selectedItems.Select(x => x.Model).ToList() : null;
		this.View?.SetSelectedProducts(this, selectedProducts);
	}

	public LazyLocalizationString Title
	{
		get => _title;

		set
		{
			if (value == _title)
				return;

			_title = value;
			this.OnPropertyChanged(nameof(Title));
		}
	}

	private void UpdateTitle()
	{
		// The title follows the mode of the settings' title; a mode outside these three cases
		// leaves Title unchanged.
		switch (this._titleModel.ChartTitleMode)
		{
			case ChartTitleMode.BuiltIn:
				this.Title = "ViewItem_ProductSelector_DefaultTitle".ToLocalizableText();
				break;

			case ChartTitleMode.Custom:
				this.Title = new LazyLocalizationString(this._titleModel.CustomTitle);
				break;

			case ChartTitleMode.None:
				this.Title = null;
				break;
		}
	}

	/// <summary>
	/// ShowTitleBar
	/// </summary>
	public bool ShowTitleBar
	{
		get => _showTitleBar;
		set
		{
			if (value == _showTitleBar)
				return;
			_showTitleBar = value;
			this.OnPropertyChanged(nameof(ShowTitleBar));
		}
	}

	#endregion

	protected override void ContextCommandsOnBeforeOpen()
	{
		base.ContextCommandsOnBeforeOpen();

		var productList = ProductList;
		// The Clear Selection entry is offered only while at least one product is selected.
		if (productList != null && productList.SelectedItems.Any())
			ContextCommands.AddItem(new ContextCommandModel("Clear Selection".ToLocalizableText(), productList.ClearSelectionCommand, iconKey: "ProductSelector.ClearSelectionIcon"));
	}

	#region Overrides of ResultViewItemViewModelBase

	protected override void OnOptionChanged(ViewItemSettingBase settings, ViewItemOptionOnChange onChange, string propertyName = null)
	{
		ProductSelectorViewItemSettings productSelectorViewItemSettings = (ProductSelectorViewItemSettings)settings;
		// Settings without a title fall back to a new ChartTitle, so UpdateTitle always has a
		// model to read.
		_titleModel = productSelectorViewItemSettings.Title ?? new ChartTitle();
		// The title bar is hidden only for the None mode.
		ShowTitleBar = _titleModel.ChartTitleMode != ChartTitleMode.None;
		base.OnOptionChanged(settings, onChange, propertyName);
	}

	#endregion

	protected override void DoClear()
	{
		_data = null;
		_processedProductList = null;
		DoUpdateDisplay();
	}

	protected override void DoGetLiveData(IViewItemLiveDataSource dataSource, ViewItemSetting model, ResultViewUserSelectionState selection)
	{
		// This item works only from historical data.
		throw new NotSupportedException();
	}

	protected override void DoGetHistoricalData(object dataSource, Guid requestId, ViewItemSetting model, ResultViewUserSelectionState selection)
	{
		var timeRange = selection.VisibleTimeRange.GetValueOrDefault();
		var ds = (IProductSelectorViewItemDataSource)dataSource;

		// Processing runs only when the cancellable request returns true; the fetched data arrives
		// in _data through the ref argument.
		if (RequestHistoricalDataCancellable(ref _data, () => ds.GetProductSelectorViewItemData(requestId, timeRange, 10000)))
			ProcessData(_data);
	}

	private void ProcessData(ProductSelectorViewItemData data)
	{
		var productList = new ResultViewItemProductSelectorProductListViewModel(data.Products);
		var currentProductList = this.ProductList;
		// The product lists are compared model by model, in order, with Equals. An identical
		// sequence keeps the current list object, so its selection and view state stay as they
		// are, and the ProductList setter later sees no change.
		if (currentProductList == null || !currentProductList.Items.Select(x => x.Model).SequenceEqual(productList.Items.Select(x => x.Model)))
		{
			// Selections carry over by matching models with Equals, and a selected product missing
			// from the new data is dropped. Example: with A and C selected and new data A and B,
			// only A stays selected. The new list is not yet subscribed, so the view learns of
			// this only when the setter installs the list.
			var selectedProducts = currentProductList?.SelectedItems.Select(x => x.Model).ToList();
			if (selectedProducts != null)
			{
				foreach (var selectedProduct in selectedProducts)
				{
					var productListItem = productList.Items.FirstOrDefault(x => Equals(x.Model, selectedProduct));

					if (productListItem != null)
						productListItem.IsSelected = true;
				}
			}

			_processedProductList = productList;
		}
		else
			_processedProductList = currentProductList;
	}

	protected override void DoUpdateDisplay()
	{
		// Assigning the prepared list installs it and pushes its selection; after DoClear the list
		// is null, which clears it and sends a null selection.
		this.ProductList = _processedProductList;
		this.UpdateTitle();
	}
}
