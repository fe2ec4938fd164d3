using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Data;
using CALREFEN.Math;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Calculation.Formula;
using CALREFEN.Math.Calculation.Film;
using CALREFEN.Toolkit.Control;
using CALREFEN.Math.Calculation.Operation;
using CALREFEN.Math.Calculation.Operation.Lowpass;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.ViewModels.MathView;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup;
using CALREFEN.UI.WPF.ViewModels.ResultView;
using CALREFEN.UI.WPF.Resources.Icons;
using CALREFEN.Toolkit.Product.Filter;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    using Annotations = CALREFEN.Toolkit.Product.Annotations;

    /// <summary>
    /// This view model represents an editor for properties.
    ///
    /// It contains all kind of properties to display and edit them via <see cref="PropertyListItemViewModel" />.
    /// <seealso cref="PropertyEditorViewModel.Properties" />
    /// <seealso cref="CALREFEN.UI.WPF.PropertyEditor.View.PropertyEditor"/>
    /// To apply properties to an <see cref="PropertyEditorViewModel" /> use <see cref="PropertyEditorViewModel.Update" />
    /// </summary>
    public class PropertyEditorViewModel : ViewModelBase
    {
        private UIObservableCollection<PropertyListItemViewModel> _properties;
        private ListCollectionView _categorizedProperties;
        private Comparison<PropertyListItemViewModel> _sortComparism = SortOrderAndAlphabeticalSortComparison;
        private Predicate<PropertyListItemViewModel> _filter;
        private PropertyListMaximizableItemViewModel _maximizedProperty;
        private bool _isPropertyMaximized;
        private bool _isPropertyLocalizationEnabled = true;
        private bool _hideCategoryIfOnlyOne = true;
        private bool _applyFilterAndSortSuspended;
        private bool _applyFilterAndSortCalledWhileSuspended;
        private List<PropertyListItemViewModel> _applyFilterAndSortCalledWhileSuspendedArguments;

        /// <summary>
        /// Gets or sets the dialog host, which must be set to the same <see cref="MessageDialogHostViewModel"/> instance as
        /// used in any dialog event coming from any control.
        /// </summary>
        public MessageDialogHostViewModel DialogHost { get; set; }

        /// <summary>
        /// Gets the property list.
        /// </summary>
        public PropertyListViewModel PropertyList { get; }

        /// <summary>
        /// The default compare comparism using <see cref="PropertyListItemViewModel.Name"/> case insensitive and culture sensitive comparism.
        /// </summary>
        public static readonly Comparison<PropertyListItemViewModel> AlphabeticalSortComparison =
            (x, y) => string.Compare(x.Name, y.Name, Babel.Babel.CurrentCulture, CompareOptions.IgnoreCase);

        /// <summary>
        /// Gets a comparing function using <see cref="PropertyListItemViewModel.SortOrder"/> and <see cref="AlphabeticalSortComparison"/> if <see cref="PropertyListItemViewModel.SortOrder"/> is equal.
        /// </summary>
        public static readonly Comparison<PropertyListItemViewModel> SortOrderAndAlphabeticalSortComparison = (x, y) =>
        {
            // Items with equal sort order fall back to the culture-sensitive name comparison, so
            // the order among them does not depend on their position in the source list.
            if (x.SortOrder.CompareTo(y.SortOrder) == 0)
            {
                return AlphabeticalSortComparison(x, y);
            }

            return x.SortOrder.CompareTo(y.SortOrder);
        };

        /// <summary>
        /// The default compare comparism using <see cref="PropertyListItemViewModel.SortOrder"/>.
        /// </summary>
        public static readonly Comparison<PropertyListItemViewModel> SortOrderSortComparism = (x, y) => x.SortOrder.CompareTo(y.SortOrder);

        /// <summary>
        /// Comparison for natural sorting. It is not set, so using it leaves the properties unsorted.
        /// </summary>
        public static readonly Comparison<PropertyListItemViewModel> NaturalSortComparison = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyEditorViewModel"/> class.
        /// </summary>
        public PropertyEditorViewModel()
        {
            // Single selection is required because the details popup and other listeners read one
            // SelectedItem.
            PropertyList = new PropertyListViewModel(this) { SelectionMode = ListSelectionMode.Single };
            CreateItemContext = new PropertyEditorViewModelCreateItemContext();
            // The default handler is registered first, so handlers added later run after it and
            // can replace e.Item for their own types.
            OnCreateItem += OnCreateItemInternal;
        }

        /// <summary>
        /// Default handler of <see cref="OnCreateItem"/> using <see cref="CreateItem"/>.
        /// </summary>
        private static void OnCreateItemInternal(object sender,PropertyEditorViewModelCreateItemEventArgs e)
        {
            // CreateItem always returns an item, so with only this handler registered every
            // property gets a view model.
            e.Item = CreateItem(e.Property, e.Context);
        }

        /// <summary>
        /// Gets a value whether the editor has properties.
        /// </summary>
        public bool HasProperties => _properties is { Count: > 0 };

        /// <summary>
        /// Gets the properties to edit.
        /// </summary>
        public UIObservableCollection<PropertyListItemViewModel> Properties
        {
            get => _properties;
            set
            {
                // Reference comparison only; assigning a new collection with the same contents
                // still raises PropertyChanged.
                if (value == _properties) return;
                _properties = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasProperties));
            }
        }

        /// <summary>
        /// Gets the properties filtered by <see cref="Filter" />, sorted by <see cref="SortComparism" /> and possibly
        /// categorized by <see cref="PropertyListItemViewModel.Category" /> via a <see cref="ListCollectionView" />.
        /// <seealso cref="Properties" />
        /// </summary>
        public ListCollectionView CategorizedProperties
        {
            get => _categorizedProperties;
            set
            {
                if (value == _categorizedProperties) return;
                _categorizedProperties = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a delegate for filtering <see cref="Properties" />.
        /// </summary>
        public Predicate<PropertyListItemViewModel> Filter
        {
            get => _filter;
            set
            {
                if (value == _filter) return;
                _filter = value;
                OnPropertyChanged();
                // Setting the filter rebuilds the whole list unless ApplyFilterAndSort is
                // currently suspended.
                ApplyFilterAndSort();
            }
        }

        /// <summary>
        /// Gets or sets a delegate for sorting <see cref="Properties" />.
        /// </summary>
        public Comparison<PropertyListItemViewModel> SortComparism
        {
            get => _sortComparism;
            set
            {
                if (value == _sortComparism) return;
                _sortComparism = value;
                OnPropertyChanged();
                ApplyFilterAndSort();
            }
        }

        /// <summary>
        /// Sets a delegate for filtering and sorting <see cref="Properties" /> at once. Should be used to avoid
        /// multiple delegate updates.
        /// </summary>
        public void SetFilterAndSort(Predicate<PropertyListItemViewModel> filter,
            Comparison<PropertyListItemViewModel> sortComparism)
        {
            // When neither delegate changed, nothing is raised and no rebuild happens.
            if (_filter == filter && _sortComparism == sortComparism)
            {
                return;
            }

            if (_filter != filter)
            {
                _filter = filter;
                OnPropertyChanged(nameof(Filter));
            }

            if (_sortComparism != sortComparism)
            {
                _sortComparism = sortComparism;
                OnPropertyChanged(nameof(SortComparism));
            }

            // A single rebuild is done even when both delegates changed, instead of one per
            // setter.
            ApplyFilterAndSort();
        }

        /// <summary>
        /// Gets or sets the maximized property.
        /// </summary>
        public PropertyListMaximizableItemViewModel MaximizedProperty
        {
            get => _maximizedProperty;
            set
            {
                if (value == _maximizedProperty) return;
                _maximizedProperty = value;
                OnPropertyChanged();
                // IsPropertyMaximized is derived here and has a private setter, so it always
                // follows MaximizedProperty.
                IsPropertyMaximized = _maximizedProperty is not null;
            }
        }

        /// <summary>
        /// Gets a value whether a property is maximized.
        /// </summary>
        public bool IsPropertyMaximized
        {
            get => _isPropertyMaximized;
            private set
            {
                if (value == _isPropertyMaximized) return;
                _isPropertyMaximized = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value whether properties to edit can be localized via <see cref="OnLocalize"/>.
        /// </summary>
        public bool IsPropertyLocalizationEnabled
        {
            get => _isPropertyLocalizationEnabled;
            set
            {
                if (value == _isPropertyLocalizationEnabled) return;
                _isPropertyLocalizationEnabled = value;
                OnPropertyChanged();

                if (PropertyList.Items is not null)
                {
                    foreach (var item in PropertyList.Items)
                    {
                        // Labels depend on this flag, so existing items are localized again right
                        // away.
                        item.Localize();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a delegate which is invoked when properties are localized whose <see cref="CALREFEN.Common.IProperty.Category"/>,
        /// <see cref="CALREFEN.Common.IProperty.DisplayName"/> or <see cref="CALREFEN.Common.IProperty.Description"/> is no encoded localizable text.
        /// If no encoded localizable text is given the model text is used.
        /// Its signature is (PropertyListItemViewModel) -> bool, whereas a return value of true indicates, that the item has been processed
        /// by the delegate.
        /// </summary>
        public Func<PropertyListItemViewModel, bool> OnLocalize { get; set; }

        /// <summary>
        /// Gets or sets a prefix which is used to localize category, name and description of a property if they are no encoded
        /// localizable text. Example: <c>LocalizationKeyPrefix</c> is <c>AnalyzeMyDataModule/AnalyzeMyDataPage/#</c> and the
        /// property name is <c>TestName</c> than the name is looked up with the key <c>AnalyzeMyDataModule/AnalyzeMyDataPage/#TestName</c>
        /// in the file <c>AnalyzeMyData.shared.en-US.resx</c>.
        /// </summary>
        public string LocalizationKeyPrefix { get; set; }

        /// <summary>
        /// Gets or sets a string which is appended to localization keys when category localization key is required (see
        /// <see cref="LocalizationKeyPrefix"/>). This includes the trailing dot. If null empty string if used.
        /// </summary>
        public string CategoryLocalizationKeyPostfix { get; set; }

        /// <summary>
        /// Gets or sets a string which is appended to localization keys when name localization key is required (see
        /// <see cref="LocalizationKeyPrefix"/>). This typically includes a leading dot. If null empty string if used.
        /// </summary>
        public string NameLocalizationKeyPostfix { get; set; }

        /// <summary>
        /// Gets or sets a string which is appended to localization keys when description localization key is required (see
        /// <see cref="LocalizationKeyPrefix"/>). This includes the trailing dot. If null empty string if used.
        /// </summary>
        public string DescriptionLocalizationKeyPostfix { get; set; }

        /// <summary>
        /// Defines whether categories should be hidden if there is only one category.
        /// </summary>
        public bool HideCategoryIfOnlyOne
        {
            get => _hideCategoryIfOnlyOne;
            set
            {
                if (value == _hideCategoryIfOnlyOne)
                {
                    return;
                }
                _hideCategoryIfOnlyOne = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Occurs when a property has been modified. This applies to the default item registered at <see cref="OnCreateItem"/>.
        /// </summary>
        public event PropertyChangedEventHandler PropertyModified;

        /// <summary>
        /// Raises the <see cref="PropertyModified"/> event. Used by the default item registration.
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        public void InvokePropertyModified(string propertyName)
        {
            PropertyModified?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Occurs when localizable strings (category, name and description) are used and either <see cref="IsPropertyLocalizationEnabled"/>
        /// is false or the strings are not encoded localizable text.
        /// </summary>
        public event EventHandler<PropertyEditorItemLocalizedEventArgs> ItemLocalized;

        /// <summary>
        /// Raises ItemLocalized event.
        /// </summary>
        /// <param name="item">Target item.</param>
        internal void InvokeItemLocalized(PropertyListItemViewModel item)
        {
            ItemLocalized?.Invoke(this, new PropertyEditorItemLocalizedEventArgs(item));
        }

        /// <summary>
        /// Gets properties to be used in <see cref="OnCreateItem"/>.
        /// </summary>
        public PropertyEditorViewModelCreateItemContext CreateItemContext { get; }

        /// <summary>
        /// Updates existing <see cref="Properties" /> to be more memory friendly.
        /// </summary>
        /// <param name="properties">The updated properties.</param>
        public void Update(IEnumerable<CALREFEN.Common.IProperty> properties)
        {
            // The suspension state is saved and restored at the end, so Update can run inside an
            // active SuspendApplyFilterAndSort without ending it early.
            var applyFilterAndSortSuspended = _applyFilterAndSortSuspended;
            var applyFilterAndSortCalledWhileSuspended = _applyFilterAndSortCalledWhileSuspended;
            var applyFilterAndSortCalledWhileSuspendedArguments = _applyFilterAndSortCalledWhileSuspendedArguments;
            _applyFilterAndSortSuspended = true;
            // Items that call ApplyFilterAndSort during the update are collected here; a null
            // entry stands for a request for a full rebuild.
            _applyFilterAndSortCalledWhileSuspendedArguments = new List<PropertyListItemViewModel>();
            bool newItemCreated = false;

            var oldHasProperties = HasProperties;
            var oldCount = PropertyList.Items?.Count ?? 0;
            // Existing items are matched by name, type and available values (by reference or by
            // sequence); matches are updated in place and only unmatched properties get a new item
            // from OnCreateItem.
            ListUpdateHelper.UpdateItems(PropertyList.Items,
                items => PropertyList.Items = items, properties,
                (x, y) =>
                    x.Name == y.Name &&
                    x.Type == y.Type &&
                    (x.AvailableValues == y.AvailableValues ||
                     x.AvailableValues is not null && y.AvailableValues is not null &&
                     x.AvailableValues.SequenceEqual(y.AvailableValues)),
                x => x.Model,
                x =>
                {
                    PropertyEditorViewModelCreateItemEventArgs args = new PropertyEditorViewModelCreateItemEventArgs(x, CreateItemContext);
                    OnCreateItem?.Invoke(this, args);
                    // A created item shifts positions in the list, so its presence forces a full
                    // rebuild below.
                    newItemCreated |= args.Item != null;
                    return args.Item;
                },
                (x, y) => x.Update(y));

            if (oldHasProperties != HasProperties)
            {
                OnPropertyChanged(nameof(HasProperties));
            }

            if (PropertyList.Items is not null)
            {
                foreach (var item in PropertyList.Items)
                {
                    item.Localize();
                }
            }

            // The flag is cleared before the replay so the ApplyFilterAndSort calls below actually
            // run.
            _applyFilterAndSortSuspended = false;
            // A full rebuild happens if any caller asked for one, if an item was created, or if
            // the count changed (for example 5 items before and 4 after); otherwise each recorded
            // item is moved, inserted or removed on its own.
            if (_applyFilterAndSortCalledWhileSuspendedArguments.Contains(null) || newItemCreated ||
                PropertyList.Items?.Count != oldCount)
            {
                ApplyFilterAndSort();
            }
            else
            {
                foreach (var args in _applyFilterAndSortCalledWhileSuspendedArguments)
                {
                    ApplyFilterAndSort(args);
                }
            }

            _applyFilterAndSortSuspended = applyFilterAndSortSuspended;
            _applyFilterAndSortCalledWhileSuspended = applyFilterAndSortCalledWhileSuspended;
            _applyFilterAndSortCalledWhileSuspendedArguments = applyFilterAndSortCalledWhileSuspendedArguments;
        }

        /// <summary>
        /// Gets an event for creating the UI-representation <see cref="PropertyListItemViewModel" /> of items based on
        /// <see cref="CALREFEN.Common.IProperty" />. You should use the default registered event handler <see cref="CreateItem"/>
        /// for registration and then extend it.
        /// </summary>
        public event EventHandler<PropertyEditorViewModelCreateItemEventArgs> OnCreateItem;

        /// <summary>
        /// Creates the UI-representation <see cref="PropertyListItemViewModel" /> of <see cref="CALREFEN.Common.IProperty" /> based
        /// on <paramref name="property" />.Type.
        /// </summary>
        /// <param name="property">The property to create a representation for.</param>
        /// <param name="context"></param>
        public static PropertyListItemViewModel CreateItem(IProperty property,
            PropertyEditorViewModelCreateItemContext context)
        {
            // Order matters: the specific types are tested before the generic checks on
            // AvailableValues, EditorType and the primitive types, so a more specific editor
            // always wins.
            if (property.Type == typeof(AxisScale))
            {
                return new AxisScalePropertyViewModel(property);
            }

            if (property.Type == typeof(TrendGraphStyle))
            {
                return new TrendGraphStylePropertyViewModel(property);
            }

            if (property.Type == typeof(ChartTitle))
            {
                return new ChartTitlePropertyViewModel(property);
            }

            if (property.Type == typeof(PositionAxisSection))
            {
                return new PositionAxisSectionPropertyViewModel(property);
            }

            if (property.Type == typeof(KnownGlyphIcon))
            {
                return new KnownGlyphIconPropertyViewModel(property);
            }

            // Nullable enums are handled here too; the Flags test reads the declared type, so for
            // a nullable enum it finds no Flags attribute and uses the single-selection list.
            if (property.Type != null && (property.Type.IsEnum || (Nullable.GetUnderlyingType(property.Type)?.IsEnum ?? false)))
            {
                bool isFlags = property.Type.GetCustomAttributes(typeof(FlagsAttribute), false).Length > 0;
                // Radio buttons take priority even for Flags enums.
                if (property.EditorType == EditorType.AsRadioButtons)
                {
                    return new EnumPropertyAsRadioButtonsViewModel(property);
                }

                if (!isFlags || property.EditorType == EditorType.ListBoxSingleSelection)
                {
                    return new EnumPropertyInListBoxViewModel(property);
                }

                return new FlagsEnumPropertyInListBoxViewModel(property);
            }

            if (property.Type == typeof(TrendClustering))
            {
                return new TrendClusteringPropertyViewModel(property);
            }

            if (property.Type == typeof(TrendDuration))
            {
                return new TrendDurationPropertyViewModel(property);
            }

            if (property.Type == typeof(TrendFilter))
            {
                return new TrendFilterPropertyViewModel(property);
            }

            if (property.Type == typeof(ExpectedMeasurementPoints))
            {
                return new ExpectedMeasurementPointsPropertyViewModel(property);
            }

            if (property.Type == typeof(SelectorTimeRange))
            {
                return new SelectorTimeRangePropertyViewModel(property);
            }

            if (property.Type == typeof(AutoUpdateBehavior))
            {
                return new AutoUpdateBehaviorPropertyViewModel(property);
            }

            // Any type not matched above that offers available values becomes a choice list, even
            // bool or string.
            if (property.AvailableValues is not null)
            {
                return new SimpleValueChoicePropertyViewModel(property);
            }

            if (property.Type == typeof(bool))
            {
                return new BooleanPropertyViewModel(property);
            }
            if (property.Type == typeof(NamedByteDataCollection))
            {
                return new NamedByteDataCollectionFromFilesPropertyViewModel(property);
            }
            // This editor is chosen by EditorType, so it takes priority over the type checks that
            // follow, except the bool and NamedByteDataCollection checks above it.
            if (property.EditorType == EditorType.LicenseKeyFileWithIdGeneratorButton)
            {
                return new LicenseKeyFileWithIdGenPropertyViewModel(property, context.PropertyOwner);
            }
            if (property.Type == typeof(NamedByteData))
            {
                return new NamedByteDataFromFilePropertyViewModel(property);
            }

            if (property.EditorType == EditorType.FolderSelector)
            {
                return new FolderSelectorPropertyViewModel(property);
            }

            if (property.EditorType == EditorType.SelectFile)
            {
                return new SelectFilePropertyViewModel(property);
            }

            if (property.Type == typeof(NamingPattern))
            {
                return new NamingPatternPropertyViewModel(property);
            }

            if (property.EditorType == EditorType.Xaml)
            {
                return new XamlPropertyViewModel(property);
            }

            if (property.Type == typeof(string))
            {
                return new StringPropertyViewModel(property);
            }
            if (property.Type == typeof(string[]))
            {
                return new StringArrayPropertyViewModel(property);
            }

            if (property.Type == typeof(int))
            {
                return new IntPropertyViewModel(property);
            }

            if (property.Type == typeof(int?))
            {
                return new OptionalIntPropertyViewModel(property);
            }

            // Plain and nullable double share one editor, unlike int and int?, which get separate
            // editors.
            if (property.Type == typeof(double) || property.Type == typeof(double?))
            {
                return new DoublePropertyViewModel(property);
            }

            if (property.Type == typeof(Velocity))
            {
                return new VelocityPropertyViewModel(property);
            }

            if (property.Type == typeof(Length))
            {
                return new LengthPropertyViewModel(property);
            }

            if (property.Type == typeof(TrendSigmaDisplay))
            {
                return new TrendSigmaDisplayPropertyViewModel(property);
            }

            if (property.Type == typeof(ScriptPartCollection))
            {
                return new ScriptPartCollectionPropertyViewModel(property);
            }

            if (property.Type == typeof(FilmLayerDefinitionCollection))
            {
                return new FilmLayerDefinitionCollectionPropertyViewModel(property);
            }

            if (property.Type == typeof(ScriptInputOrOutputCollection))
            {
                return new ScriptInputOrOutputCollectionPropertyViewModel(property);
            }

            if (property.Type == typeof(InterpolationSettings))
            {
                return new InterpolationSettingsPropertyViewModel(property);
            }

            if (property.Type == typeof(DatabaseImportResultCollection))
            {
                return new DatabaseImportResultCollectionPropertyViewModel(property);
            }

            if (property.Type == typeof(Color) || property.Type == typeof(Color?))
            {
                return new ColorPropertyViewModel(property);
            }

            if (property.Type == typeof(SolidColorBrush) || property.Type == typeof(LinearGradientBrush) ||
                property.Type == typeof(RadialGradientBrush) || property.Type == typeof(ImageBrush))
            {
                return new BrushPropertyViewModel(property);
            }

            if (property.Type == typeof(FontFamily))
            {
                return new FontFamilyPropertyViewModel(property);
            }

            if (property.Type == typeof(FontWeight))
            {
                return new FontWeightPropertyViewModel(property);
            }

            if (property.Type == typeof(Thickness))
            {
                return new ThicknessPropertyViewModel(property);
            }

            if (property.Type == typeof(GridLength))
            {
                return new GridLengthPropertyViewModel(property);
            }

            if (property.Type == typeof(SpectralGlassDetectionSettings))
            {
                return new GlassDetectionSettingsPropertyViewModel(property, context.WavelengthArray);
            }

            if (property.Type == typeof(BasicGlassDetectionSettings))
            {
                return new GlassDetectionSettingsPropertyViewModel(property);
            }

            if (property.Type == typeof(FilterList))
            {
                return new FilterListPropertyViewModel(property);
            }

            if (property.Type == typeof(AveragesSettings))
            {
                return new AveragesSettingsPropertyViewModel(property, context.UnitParameter);
            }

            if (property.Type == typeof(Annotations))
            {
                return new AnnotationsPropertyViewModel(property, context.ResultViewItem);
            }

            // default
            return new PropertyListItemViewModel(property, true);
        }

        /// <summary>
        /// Should be called when applying <see cref="Filter" /> or <see cref="SortComparism" /> or after updating existing
        /// <see cref="Properties" /> via <see cref="Update" />. Updates <see cref="Properties" />. Use this only if
        /// filter or sorting is used because the observable collection of <see cref="Properties" /> are recreated.
        /// <seealso cref="Filter" />
        /// <seealso cref="SortComparism" />
        /// </summary>
        /// <param name="item"></param>
        internal void ApplyFilterAndSort(PropertyListItemViewModel item = null)
        {
            // While suspended, calls are only recorded; the record is replayed by Update or by
            // ResumeApplyFilterAndSort.
            if (_applyFilterAndSortSuspended)
            {
                _applyFilterAndSortCalledWhileSuspended = true;
                _applyFilterAndSortCalledWhileSuspendedArguments?.Add(item);
                return;
            }
            if (PropertyList.Items is null)
            {
                Properties = null;
                CategorizedProperties = null;
                return;
            }

            // Hidden items and items of the plain base type are always left out, whatever the
            // filter says; a null filter accepts every item.
            var properties = PropertyList.Items.Where(x => x.IsVisible && x.GetType() != typeof(PropertyListItemViewModel) && (Filter?.Invoke(x) ?? true)).ToList();

            // A null comparison, as with NaturalSortComparison, keeps the order of
            // PropertyList.Items.
            if (SortComparism is not null)
            {
                properties =
                    properties.OrderBy(x => x, new ComparisonComparer<PropertyListItemViewModel>(SortComparism))
                        .ToList();
            }
            // Properties is bound to the UI, so it is replaced or changed on the application
            // thread.
            ThreadingOperations.ExecuteOrInvokeInAppThread(() =>
            {
                if (item is null)
                {
                    Properties = new UIObservableCollection<PropertyListItemViewModel>(properties);
                    var view = new ListCollectionView(Properties);
                    // Grouping is added only when two or more categories exist or hiding is turned
                    // off; an empty list has no categories and so stays ungrouped.
                    if (!HideCategoryIfOnlyOne ||
                        Properties.Select(x => x.Category).Distinct().Count() > 1)
                    {
                        view.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
                    }
                    CategorizedProperties = view;
                    return;
                }

                // no full recreate, just update observable collection
                if (properties.Contains(item))
                {
                    if (Properties.Contains(item))
                    {
                        // old index: Properties.IndexOf(item), new index: properties.IndexOf(item)
                        Properties.Move(Properties.IndexOf(item), properties.IndexOf(item));
                    }
                    else
                    {
                        int desiredIndex = properties.IndexOf(item);
                        // The insert position is the number of shown items that come before the
                        // item in the new order, which keeps the relative order stable without a
                        // full rebuild.
                        Properties.Insert(Properties.TakeWhile(x => properties.IndexOf(x) < desiredIndex).Count(), item);
                    }
                }
                else
                {
                    Properties.Remove(item);
                }
            });

            // A maximized item that was filtered out or removed is cleared, so the view never
            // keeps it maximized while it is no longer listed.
            if (MaximizedProperty is not null)
            {
                if (Properties is null || !Properties.Contains(MaximizedProperty))
                {
                    MaximizedProperty = null;
                }
            }
        }

        /// <summary>
        /// Suspends a running <see cref="ApplyFilterAndSort"/>. If calls are made while suspended, a single full
        /// update is executed after suspending ends.
        /// </summary>
        /// <returns>Disposeable to end suspending.</returns>
        [Pure]
        public IDisposable SuspendApplyFilterAndSort()
        {
            // Nested suspenders are not counted: the first one disposed ends the suspension.
            _applyFilterAndSortSuspended = true;
            return new ApplyFilterAndSortSuspender(this);
        }

        internal class ApplyFilterAndSortSuspender : IDisposable
        {
            private readonly PropertyEditorViewModel _target;
            private bool _isDisposed;

            internal ApplyFilterAndSortSuspender(PropertyEditorViewModel target)
            {
                _target = target;
            }

            /// <inheritdoc />
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Releases the unmanaged resources used by the <see cref="ApplyFilterAndSortSuspender"/> and optionally
            /// releases the managed resources.
            /// </summary>
            /// <param name="disposing">
            /// true to release both managed and unmanaged resources; false to release only unmanaged resources.
            /// </param>
            protected virtual void Dispose(bool disposing)
            {
                // Repeated Dispose calls resume only once.
                if (!disposing || _isDisposed)
                {
                    return;
                }

                _isDisposed = true;

                _target.ResumeApplyFilterAndSort();
            }
        }

        private void ResumeApplyFilterAndSort()
        {
            _applyFilterAndSortSuspended = false;

            // Calls recorded while suspended lead to exactly one full rebuild, whatever the item
            // arguments were.
            if (_applyFilterAndSortCalledWhileSuspended)
            {
                _applyFilterAndSortCalledWhileSuspended = false;
                ApplyFilterAndSort();
            }
        }

        /// <summary>
        /// Delegate for <see cref="OnLocalize"/> which provides lazy localization. Uses <see cref="PropertyEditorViewModel.LocalizationKeyPrefix"/>,
        /// <see cref="PropertyEditorViewModel.CategoryLocalizationKeyPostfix"/>, <see cref="PropertyEditorViewModel.NameLocalizationKeyPostfix"/>,
        /// and <see cref="PropertyEditorViewModel.DescriptionLocalizationKeyPostfix"/> to generate the lookup key if required.
        /// </summary>
        /// <param name="item">Delegate's signature.</param>
        /// <returns>Always true because current thread is always UI thread.</returns>
        public static bool LazyLocalization(PropertyListItemViewModel item)
        {
            var model = item.Model;
            // An empty or null DisplayName falls back to the model's Name.
            var fallbackName = !string.IsNullOrEmpty(model.DisplayName) ? model.DisplayName : model.Name;
            // Items with no list, with localization turned off, or with an already localized model
            // show the raw model text and raise no ItemLocalized.
            if (model.IsLocalized || item.List == null || !item.List.Parent.IsPropertyLocalizationEnabled)
            {
                item.Category = model.Category;
                item.Name = fallbackName;
                item.Description = model.Description;
            }
            else
            {
                item.Category = model.Category.IsEncodedLocalizableText() ? model.Category.Localize() : model.Category;
                item.Name = fallbackName.IsEncodedLocalizableText() ? fallbackName.Localize() : fallbackName;
                item.Description = model.Description.IsEncodedLocalizableText() ? model.Description.Localize() : model.Description;
                // ItemLocalized is raised after all three labels are set, so handlers see the
                // final values.
                item.List.Parent.InvokeItemLocalized(item);
            }
            return true;
        }
    }
}
