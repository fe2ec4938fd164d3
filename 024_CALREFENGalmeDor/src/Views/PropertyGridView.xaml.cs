/*
 * Hosts a Telerik RadPropertyGrid, hands it the Item taken one-way from the data context's
 * "Provider", and reshapes each property row the grid auto-generates. For each
 * ObservableComposablePropertyDescriptor the row gets localized texts and a visibility bound to
 * the descriptor. Depending on EditorType or the property's type, the row also gets an editor
 * template built in code with FrameworkElementFactory. Most of these editors are a view placed
 * inside an EditorHullTextBox template, with a view model over the descriptor as DataContext, and
 * the hull passes its read-only state on to that view model. When the provider reports a
 * "Properties" change or the localization culture changes, Item is reset to null and back and its
 * binding is restored. ShowCompact and IsGrouped switch layout settings on the inner grid.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.GalmeDor.Base;
using CALREFEN.GalmeDor.ViewModels;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.Behaviors;
using CALREFEN.UI.WPF.Converters;
using CALREFEN.UI.WPF.Localization;
using CALREFEN.UI.WPF.Selectors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.PropertyGrid;
using PropertyDefinition = Telerik.Windows.Controls.Data.PropertyGrid.PropertyDefinition;

namespace CALREFEN.GalmeDor.Views
{
	public partial class PropertyGridView : IWeakEventListener
	{
		/// <summary>
		/// The change callback runs only when the value actually changes, so at the default false
		/// neither branch of ShowCompactPropertyChanged is applied and the inner grid keeps its
		/// XAML settings until the first change.
		/// </summary>
		public static readonly DependencyProperty ShowCompactProperty = DependencyProperty.Register(
			"ShowCompact", typeof (bool), typeof (PropertyGridView), new PropertyMetadata(default(bool), ShowCompactPropertyChanged));

		public PropertyGridView()
		{
			InitializeComponent();

			// The grid's Language sets the culture used by its bindings to format and parse
			// values, so editors follow a fixed English culture whatever the current UI culture
			// is.
			_propertyGrid.Language = XmlLanguage.GetLanguage(CultureInfo.CreateSpecificCulture("en").IetfLanguageTag);
			_propertyGrid.Loaded += PropertyGridLoaded;

			// One-way binding to the data context's Provider; ItemPropertyChanged forwards each
			// new value to the inner grid. Any later local assignment to Item replaces this
			// binding, which is why ReceiveWeakEvent sets it again.
			SetBinding(ItemProperty, new Binding("Provider")
				{
					Mode = BindingMode.OneWay
				});

			// Registers through the weak-event listener interface, so culture changes arrive in
			// ReceiveWeakEvent.
			LocalizeDictionary.AddEventListener(this);
		}

		/// <summary>
		/// The grid's ScrollViewers are found in visual-tree order. When the search box is visible,
		/// the one at index 0 is taken as the search box's own, so index 1 is the property area;
		/// otherwise index 0 is. For example, with the search box visible and only one viewer
		/// found, the length check skips the change.
		/// </summary>
		private static void PropertyGridLoaded(object sender, RoutedEventArgs e)
		{
			var propertyGrid = (RadPropertyGrid) sender;

			var scrollViewers = propertyGrid.ChildrenOfType<ScrollViewer>().ToArray();

			var offset = propertyGrid.SearchBoxVisibility == Visibility.Visible ? 1 : 0;

			if (scrollViewers.Length > offset)
			{
				scrollViewers[offset].HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
			}
		}

		private void PropertyGridAutoGeneratingPropertyDefinition(object sender, AutoGeneratingPropertyDefinitionEventArgs e)
		{
			// Only this descriptor type is customized; rows for any other descriptor keep the
			// grid's default handling.
			var descriptor = e.PropertyDefinition.SourceProperty.Descriptor as ObservableComposablePropertyDescriptor;
			if (descriptor == null)
			{
				return;
			}

			// check if it should be ignored or not.
			if (IgnoredProperties != null && IgnoredProperties.Split(',').Select(x => x.Trim()).Contains(descriptor.Name))
			{
				e.Cancel = true;
				return;
			}

			e.PropertyDefinition.DisplayName = descriptor.DisplayName.Localize();
			e.PropertyDefinition.GroupName = descriptor.Category.Localize();
			e.PropertyDefinition.Description = descriptor.Description.Localize();

			var bvc = CALREFEN.UI.WPF.Converters.BooleanToVisibilityConverter.TrueVisibleFalseCollapsed;
			// Binding the row's Visibility to the descriptor lets the row show or hide as
			// IsVisible changes after generation, not only at this moment.
			BindingOperations.SetBinding(e.PropertyDefinition,
				PropertyDefinition.VisibilityProperty,
				new Binding("IsVisible")
					{
						Source = descriptor,
						Converter = bvc
					});

			// we don't need to go any further.
			if (!descriptor.IsVisible)
			{
				return;
			}

			// let's find the editor for this property.
			FrameworkElementFactory visualTree = null;
			// Each case picks a builder that returns a root factory; a null result leaves the
			// grid's default editor in place.
			switch (descriptor.EditorType)
			{
				case EditorType.SpectralFile:
					visualTree = CreateSpectralFileEditor(descriptor);
					break;
				case EditorType.DataFile:
					visualTree = CreateDataFileEditor(descriptor);
					break;
				case EditorType.IpAddress:
					visualTree = CreateIpAddressEditor(descriptor);
					break;
				case EditorType.OperationBehaviorMapping:
					visualTree = CreateOperationBehaviorMappingEditor(descriptor);
					break;
				case EditorType.StartTriggerConfiguration:
					visualTree = CreateStartTriggerConfigurationEditor(descriptor);
					break;
				case EditorType.EthernetDeviceIpAddress:
					visualTree = CreateEthernetDeviceIpAddressEditor(descriptor);
					break;
				case EditorType.AdjustedNumber:
					visualTree = CreateAdjustedNumberEditor(descriptor);
					break;
				case EditorType.FilteredAvailableValueList:
					visualTree = CreateFilteredAvailableValueListEditor(descriptor);
					break;
				case EditorType.FolderSelector:
					visualTree = CreateFolderSelectorEditor(descriptor);
					break;
				case EditorType.FileSelector:
					visualTree = CreateFileSelectorEditor(descriptor);
					break;
				case EditorType.DefaultBehaviorMapping:
					visualTree = CreateDefaultBehaviorMappingEditor(descriptor);
					break;
				case EditorType.EthernetDeviceConfiguration:
					// This editor type deliberately gets no custom template here.
					break;
				default:
					// this should be on the default editor case, but it seems
					// that not all arrays are rendered as List<T>.
					if (descriptor.PropertyType.IsArray)
					{
						visualTree = CreateArrayEditor(descriptor);
					}
					else if (descriptor.IsReadOnly && descriptor.PropertyType.IsGenericType)
					{
						// we may need to handle some generic types differently.
						var interfaceTypeNames = descriptor.PropertyType.GetInterfaces().Select(x => x.Name);

						// The generic definition's Name carries the arity suffix, so comparing
						// names matches any closed IReadOnlyCollection<T>, whatever its element
						// type.
						var iReadOnlyCollectionName = typeof (IReadOnlyCollection<>).Name;

						if (descriptor.PropertyType.Name == iReadOnlyCollectionName || interfaceTypeNames.Contains(iReadOnlyCollectionName))
						{
							visualTree = CreateArrayEditor(descriptor);
						}
					}
					break;
			}

			// ok, let's use this custom one instead.
			if (descriptor.PropertyType.IsEnum && descriptor.PropertyType.GetCustomAttributes(typeof(FlagsAttribute), false).Length > 0)
			{
				visualTree = CreateCustomEditor(new PropertyGridFlagsEnumEditorViewModel(descriptor));
			}

			if (visualTree == null)
			{
				return;
			}

			// The factory tree becomes the template's VisualTree, so the grid builds a new element
			// tree from it for each editor instance.
			var template = new DataTemplate
				{
					VisualTree = visualTree
				};

			// Sealing freezes the template and its factories so they cannot be changed after being
			// handed to the grid.
			template.Seal();

			e.PropertyDefinition.EditorTemplate = template;
		}

		/// <summary>
		/// Gets or sets a value that indicates whether the property grid is
		/// expanded or condensed (default: false).
		/// </summary>
		public bool ShowCompact
		{
			get
			{
				return (bool) GetValue(ShowCompactProperty);
			}
			set
			{
				SetValue(ShowCompactProperty, value);
			}
		}

		/// <summary>
		/// In both modes the sort/group buttons, search box and field indicators are hidden. With
		/// the search box collapsed, PropertyGridLoaded uses scroll viewer index 0. Compact mode is
		/// ungrouped, hierarchical, has a 252-unit label column and no border; normal mode is
		/// grouped and flat, has the default label width and a 1-unit top border. IsGrouped is
		/// written straight to the inner grid, so this view's own IsGrouped property is not updated
		/// to match.
		/// </summary>
		private static void ShowCompactPropertyChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			var panel = (PropertyGridView) s;

			if ((bool) e.NewValue)
			{
				panel._propertyGrid.SortAndGroupButtonsVisibility = Visibility.Collapsed;
				panel._propertyGrid.SearchBoxVisibility = Visibility.Collapsed;
				panel._propertyGrid.IsGrouped = false;
				panel._propertyGrid.RenderMode = RenderMode.Hierarchical;
				panel._propertyGrid.FieldIndicatorVisibility = Visibility.Collapsed;

				// resize label column.
				panel._propertyGrid.LabelColumnWidth = new GridLength(252);

				// get rid of borders.
				panel._propertyGrid.BorderThickness = new Thickness(0.0, 0.0, 0.0, 0.0);
				panel._propertyGrid.BorderBrush = Brushes.White;
			}
			else
			{
				panel._propertyGrid.SortAndGroupButtonsVisibility = Visibility.Collapsed;
				panel._propertyGrid.SearchBoxVisibility = Visibility.Collapsed;
				panel._propertyGrid.IsGrouped = true;
				panel._propertyGrid.RenderMode = RenderMode.Flat;
				panel._propertyGrid.FieldIndicatorVisibility = Visibility.Collapsed;

				// restore default column width.
				panel._propertyGrid.ClearValue(RadPropertyGrid.LabelColumnWidthProperty);

				// restore borders.
				panel._propertyGrid.BorderThickness = new Thickness(0.0, 1.0, 0.0, 0.0);
				panel._propertyGrid.ClearValue(BorderBrushProperty);
			}
		}

		/// <summary>
		/// Gets or sets the list of ignored properties. This list is separated
		/// by commas.
		/// </summary>
		public string IgnoredProperties
		{
			get
			{
				return (string) GetValue(IgnoredPropertiesProperty);
			}
			set
			{
				SetValue(IgnoredPropertiesProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="IgnoredProperties"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IgnoredPropertiesProperty = DependencyProperty.Register(
			"IgnoredProperties", typeof (string), typeof (PropertyGridView), new PropertyMetadata(default(string)));

		/// <summary>
		/// Builds a hull editor. The view is the sole element of the hull's ControlTemplate, and
		/// its DataContext is bound to the view model itself, because BindsDirectlyToSource is set
		/// with no path. The view model is created once here, so every element built from this
		/// template shares that one instance. The other hull builders below follow the same
		/// pattern.
		/// </summary>
		private static FrameworkElementFactory CreateSpectralFileEditor(ObservableComposablePropertyDescriptor descriptor)
		{
			var editor = new FrameworkElementFactory(typeof (PropertyGridSpectralFileEditorView));

			var hull = new FrameworkElementFactory(typeof (EditorHullTextBox));
			hull.SetValue(TemplateProperty, new ControlTemplate(typeof (EditorHullTextBox))
				{
					VisualTree = editor
				});

			var mainBinding = new Binding
				{
					BindsDirectlyToSource = true,
					Source = new PropertyGridSpectralFileEditorViewModel(descriptor)
				};

			editor.SetBinding(DataContextProperty, mainBinding);

			return hull;
		}

		/// <summary>
		/// Same hull pattern, using the data-file view and view model.
		/// </summary>
		private static FrameworkElementFactory CreateDataFileEditor(ObservableComposablePropertyDescriptor descriptor)
		{
			var editor = new FrameworkElementFactory(typeof (PropertyGridDataFileEditorView));

			var hull = new FrameworkElementFactory(typeof (EditorHullTextBox));

			hull.SetValue(TemplateProperty, new ControlTemplate(typeof (EditorHullTextBox))
				{
					VisualTree = editor
				});

			var mainBinding = new Binding
				{
					BindsDirectlyToSource = true,
					Source = new PropertyGridDataFileEditorViewModel(descriptor)
				};

			editor.SetBinding(DataContextProperty, mainBinding);

			return hull;
		}

		/// <summary>
		/// A themed TextBox bound to the descriptor's Value. TextBox.Text binds two-way by default
		/// and updates the source when focus is lost, and the attached behavior also pushes the
		/// text to the source when Enter is pressed.
		/// </summary>
		private static FrameworkElementFactory CreateIpAddressEditor(ObservableComposablePropertyDescriptor descriptor)
		{
			// who needs xaml if you can use the API! ;-) .
			var editorFactory = new FrameworkElementFactory(typeof (TextBox));

			// apply the current application theme.
			editorFactory.SetValue(StyleManager.ThemeProperty, StyleManager.ApplicationTheme);

			// apply desirable stuff.
			editorFactory.SetValue(Control.PaddingProperty, new Thickness(5.0, 0.0, 5.0, 0.0));
			editorFactory.SetValue(Control.BackgroundProperty, Brushes.White);

			// update source when pressing return.
			editorFactory.SetValue(UpdatePropertySourceWhenEnterPressedBehavior.PropertyProperty, TextBox.TextProperty);

			// setup the bindings.
			var mainBinding = new Binding("Value")
				{
					BindsDirectlyToSource = true,
					Source = descriptor
				};

			editorFactory.SetBinding(TextBox.TextProperty, mainBinding);

			return editorFactory;
		}

		/// <summary>
		/// Same TextBox setup as the IP address editor, with a converter between Value and the
		/// text.
		/// </summary>
		private static FrameworkElementFactory CreateAdjustedNumberEditor(ObservableComposablePropertyDescriptor descriptor)
		{
			// who needs xaml if you can use the API! ;-) .
			var editorFactory = new FrameworkElementFactory(typeof (TextBox));

			// apply the current application theme.
			editorFactory.SetValue(StyleManager.ThemeProperty, StyleManager.ApplicationTheme);

			// apply desirable stuff.
			editorFactory.SetValue(Control.PaddingProperty, new Thickness(5.0, 0.0, 5.0, 0.0));
			editorFactory.SetValue(Control.BackgroundProperty, Brushes.White);

			// update source when pressing return.
			editorFactory.SetValue(UpdatePropertySourceWhenEnterPressedBehavior.PropertyProperty, TextBox.TextProperty);

			// setup the bindings.
			var mainBinding = new Binding("Value")
				{
					BindsDirectlyToSource = true,
					Source = descriptor,

					// add offset to whatever value we had.
					Converter = new OffsetUInt32Converter
						{
							Offset = descriptor.AdjustedNumberOffset
						}
				};

			editorFactory.SetBinding(TextBox.TextProperty, mainBinding);

			return editorFactory;
		}

		/// <summary>
		/// Hull pattern using the operation behavior mapping view and view model.
		/// </summary>
		private static FrameworkElementFactory CreateOperationBehaviorMappingEditor(ObservableComposablePropertyDescriptor descriptor)
		{
			var operationBehaviorMappingEditor = new FrameworkElementFactory(typeof (PropertyGridOperationBehaviorMappingEditorView));

			var hull = new FrameworkElementFactory(typeof (EditorHullTextBox));

			hull.SetValue(TemplateProperty,
				new ControlTemplate(typeof (EditorHullTextBox))
					{
						VisualTree = operationBehaviorMappingEditor
					});

			var mainBinding = new Binding
				{
					BindsDirectlyToSource = true,
					Source = new PropertyGridOperationBehaviorMappingEditorViewModel(descriptor)
				};

			operationBehaviorMappingEditor.SetBinding(DataContextProperty, mainBinding);

			return hull;
		}

		/// <summary>
		/// Hull pattern using the default behavior mapping view and view model.
		/// </summary>
		private static FrameworkElementFactory CreateDefaultBehaviorMappingEditor(ObservableComposablePropertyDescriptor descriptor)
		{
			var defaultBehaviorMappingEditor = new FrameworkElementFactory(typeof (PropertyGridDefaultBehaviorMappingEditorView));

			var hull = new FrameworkElementFactory(typeof (EditorHullTextBox));

			hull.SetValue(TemplateProperty,
				new ControlTemplate(typeof (EditorHullTextBox))
					{
						VisualTree = defaultBehaviorMappingEditor
					});

			var mainBinding = new Binding
				{
					BindsDirectlyToSource = true,
					Source = new PropertyGridDefaultBehaviorMappingEditorViewModel(descriptor)
				};

			defaultBehaviorMappingEditor.SetBinding(DataContextProperty, mainBinding);

			return hull;
		}

		/// <summary>
		/// Hull pattern using the start trigger configuration view and view model.
		/// </summary>
		private static FrameworkElementFactory CreateStartTriggerConfigurationEditor(ObservableComposablePropertyDescriptor descriptor)
		{
			var startTriggerConfigurationEditor = new FrameworkElementFactory(typeof (PropertyGridStartTriggerConfigurationEditorView));

			var hull = new FrameworkElementFactory(typeof (EditorHullTextBox));

			hull.SetValue(TemplateProperty,
				new ControlTemplate(typeof (EditorHullTextBox))
					{
						VisualTree = startTriggerConfigurationEditor
					});

			var mainBinding = new Binding
				{
					BindsDirectlyToSource = true,
					Source = new PropertyGridStartTriggerConfigurationEditorViewModel(descriptor)
				};

			startTriggerConfigurationEditor.SetBinding(DataContextProperty, mainBinding);

			return hull;
		}

		/// <summary>
		/// Hull pattern using the Ethernet device IP address view and view model.
		/// </summary>
		private static FrameworkElementFactory CreateEthernetDeviceIpAddressEditor(ObservableComposablePropertyDescriptor descriptor)
		{
			var ipAddressEditor = new FrameworkElementFactory(typeof (PropertyGridEthernetDeviceIpAddressEditorView));

			var hull = new FrameworkElementFactory(typeof (EditorHullTextBox));

			hull.SetValue(TemplateProperty,
				new ControlTemplate(typeof (EditorHullTextBox))
					{
						VisualTree = ipAddressEditor
					});

			var mainBinding = new Binding
				{
					BindsDirectlyToSource = true,
					Source = new PropertyGridEthernetDeviceIpAddressEditorViewModel(descriptor)
				};

			ipAddressEditor.SetBinding(DataContextProperty, mainBinding);

			return hull;
		}

		/// <summary>
		/// Text editor for arrays and read-only collections. The text conversion comes from
		/// SimpleArrayValueConverters for the exact property type, and input is committed on lost
		/// focus or Enter, as with the IP address editor.
		/// </summary>
		private static FrameworkElementFactory CreateArrayEditor(ObservableComposablePropertyDescriptor descriptor)
		{
			var arrayEditor = new FrameworkElementFactory(typeof (TextBox));

			// apply the current application theme.
			arrayEditor.SetValue(StyleManager.ThemeProperty, StyleManager.ApplicationTheme);

			// apply desirable stuff.
			arrayEditor.SetValue(Control.PaddingProperty, new Thickness(5.0, 0.0, 5.0, 0.0));
			arrayEditor.SetValue(Control.BackgroundProperty, Brushes.White);

			// update source when pressing return.
			arrayEditor.SetValue(UpdatePropertySourceWhenEnterPressedBehavior.PropertyProperty, TextBox.TextProperty);

			// setup the bindings.
			var mainBinding = new Binding("Value")
				{
					BindsDirectlyToSource = true,
					Source = descriptor,
					Converter = SimpleArrayValueConverters.CreateConverter(descriptor.PropertyType, false)
				};

			arrayEditor.SetBinding(TextBox.TextProperty, mainBinding);

			return arrayEditor;
		}

		/// <summary>
		/// The filtered list editor uses the available-value-list view and view model; this builder
		/// adds no filtering of its own.
		/// </summary>
		private static FrameworkElementFactory CreateFilteredAvailableValueListEditor(ObservableComposablePropertyDescriptor descriptor)
		{
			var filteredAvailableValueListEditor = new FrameworkElementFactory(typeof (PropertyGridAvailableValueListEditorView));

			var hull = new FrameworkElementFactory(typeof (EditorHullTextBox));

			hull.SetValue(TemplateProperty,
				new ControlTemplate(typeof (EditorHullTextBox))
					{
						VisualTree = filteredAvailableValueListEditor
					});

			var mainBinding = new Binding
				{
					BindsDirectlyToSource = true,
					Source = new PropertyGridAvailableValueListEditorViewModel(descriptor)
				};

			filteredAvailableValueListEditor.SetBinding(DataContextProperty, mainBinding);

			return hull;
		}

		/// <summary>
		/// Used for [Flags] enums. The view type is looked up from the view model instance through
		/// ViewLocator rather than named here, then wrapped in a hull like the other editors.
		/// </summary>
		private static FrameworkElementFactory CreateCustomEditor(PropertyGridEditorViewModel viewModel)
		{
			var view = new FrameworkElementFactory(ViewLocator.GetViewType(viewModel));

			var hull = new FrameworkElementFactory(typeof (EditorHullTextBox));

			hull.SetValue(TemplateProperty,
				new ControlTemplate(typeof (EditorHullTextBox))
					{
						VisualTree = view
					});

			var mainBinding = new Binding
				{
					BindsDirectlyToSource = true,
					Source = viewModel
				};

			view.SetBinding(DataContextProperty, mainBinding);

			return hull;
		}

		/// <summary>
		/// Hull pattern using the folder selector view and view model.
		/// </summary>
		private static FrameworkElementFactory CreateFolderSelectorEditor(ObservableComposablePropertyDescriptor descriptor)
		{
			var folderSelectorEditor = new FrameworkElementFactory(typeof (PropertyGridFolderSelectorEditorView));

			var hull = new FrameworkElementFactory(typeof (EditorHullTextBox));

			hull.SetValue(TemplateProperty, new ControlTemplate(typeof (EditorHullTextBox))
				{
					VisualTree = folderSelectorEditor
				});

			var mainBinding = new Binding
				{
					BindsDirectlyToSource = true,
					Source = new PropertyGridFolderSelectorEditorViewModel(descriptor)
				};

			folderSelectorEditor.SetBinding(DataContextProperty, mainBinding);

			return hull;
		}

		/// <summary>
		/// Hull pattern using the file selector view and view model.
		/// </summary>
		private static FrameworkElementFactory CreateFileSelectorEditor(ObservableComposablePropertyDescriptor descriptor)
		{
			var fileSelectorEditor = new FrameworkElementFactory(typeof (PropertyGridFileSelectorEditorView));

			var hull = new FrameworkElementFactory(typeof (EditorHullTextBox));

			hull.SetValue(TemplateProperty, new ControlTemplate(typeof (EditorHullTextBox))
				{
					VisualTree = fileSelectorEditor
				});

			var mainBinding = new Binding
				{
					BindsDirectlyToSource = true,
					Source = new PropertyGridFileSelectorEditorViewModel(descriptor)
				};

			fileSelectorEditor.SetBinding(DataContextProperty, mainBinding);

			return hull;
		}

		/// <summary>
		/// Gets or sets the <see cref="IObservableComposablePropertyProvider"/>.
		/// </summary>
		public object Item
		{
			get
			{
				return GetValue(ItemProperty);
			}
			set
			{
				SetValue(ItemProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="Item"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ItemProperty = DependencyProperty.Register
			(
				"Item",
				typeof (object),
				typeof (PropertyGridView),
				new UIPropertyMetadata(ItemPropertyChanged)
			);

		/// <summary>
		/// Forwards every new value, null included, to the inner grid. It then moves the weak
		/// "Properties" listener from the old provider to the new one, and values that are not
		/// ObservableComposablePropertyProvider instances get no listener.
		/// </summary>
		private static void ItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var panel = (PropertyGridView) d;

			panel._propertyGrid.Item = e.NewValue;

			if (e.OldValue is ObservableComposablePropertyProvider)
			{
				PropertyChangedEventManager.RemoveListener((ObservableComposablePropertyProvider) e.OldValue, panel, "Properties");
			}

			if (e.NewValue is ObservableComposablePropertyProvider)
			{
				PropertyChangedEventManager.AddListener((ObservableComposablePropertyProvider) e.NewValue, panel, "Properties");
			}
		}

		/// <summary>
		/// Every call returns true, so each delivered event counts as handled. Both refresh paths
		/// are queued through BeginInvokeInAppThread, so they run later on the application thread
		/// rather than inside the sender's notification.
		/// </summary>
		public bool ReceiveWeakEvent(System.Type managerType, object sender, EventArgs e)
		{
			if (managerType == typeof (PropertyChangedEventManager))
			{
				if (((PropertyChangedEventArgs) e).PropertyName == "Properties")
				{
					// Setting Item to null and back sends the inner grid null and then the
					// provider again, and it also removes and re-adds the "Properties" listener.
					// The two local assignments replace the one-way binding, so it is restored
					// afterwards and Item follows Provider again.
					ThreadingOperations.BeginInvokeInAppThread(() =>
						{
							var oldValue = Item;
							Item = null;
							Item = oldValue;

							SetBinding(ItemProperty, new Binding("Provider")
								{
									Mode = BindingMode.OneWay
								});
						});
				}

				return true;
			}

			if (managerType == typeof (LocalizeDictionary.WeakCultureChangedEventManager))
			{
				// The same reset runs on culture changes, so that the localized texts applied in
				// the auto-generation handler are applied again for the new culture.
				ThreadingOperations.BeginInvokeInAppThread(() =>
					{
						var oldValue = Item;
						Item = null;
						Item = oldValue;

						SetBinding(ItemProperty, new Binding("Provider")
							{
								Mode = BindingMode.OneWay
							});
					});

				return true;
			}

			return true;
		}

		/// <summary>
		/// Forwards the value to the inner grid. The metadata default is true, so this runs only
		/// after a change, and ShowCompact can later overwrite the inner grid's grouping without
		/// updating this property.
		/// </summary>
		private static void OnIsGroupedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var isGrouped = (bool) e.NewValue;
			var control = d as PropertyGridView;
			if (control != null)
			{
				control._propertyGrid.IsGrouped = isGrouped;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating if the 
		/// properties are grouped by their category.
		/// </summary>
		/// <value>
		///   <c>true</c> if the properties are grouped by their category; otherwise, <c>false</c>. Default is <c>true</c>.
		/// </value>
		public bool IsGrouped
		{
			get
			{
				return (bool)GetValue(IsGroupedProperty);
			}
			set { SetValue(IsGroupedProperty, value); }
		}

		// Using a DependencyProperty as the backing store for IsGrouped.This enables animation, styling, binding, etc..
		public static readonly DependencyProperty IsGroupedProperty =
			DependencyProperty.Register("IsGrouped", typeof(bool), typeof(PropertyGridView), new FrameworkPropertyMetadata(true, OnIsGroupedPropertyChanged));
		/// <summary>
		/// Helper class that hosts an editor and passes its read-only state on to the editor's view model.
		/// </summary>
		private class EditorHullTextBox : TextBox
		{
			/// <summary>
			/// Watches this TextBox's IsReadOnly, so a read-only state set on the hull reaches the
			/// hosted editor's view model.
			/// </summary>
			private readonly DependencyPropertyChangeNotifier _isReadOnlyChangeNotifier;

			public EditorHullTextBox()
			{
				// create the notifier to detect changes on the IsReadOnly property.
				_isReadOnlyChangeNotifier = new DependencyPropertyChangeNotifier(this, IsReadOnlyProperty);

				// update the template if needed.
				_isReadOnlyChangeNotifier.ValueChanged += IsReadOnlyChanged;
				// IsReadOnlyChanged does nothing before the hull is loaded, because the template
				// child may not exist yet, so the Loaded handler replays it once the tree is
				// ready.
				Loaded += OnLoaded;
			}

			// force a visual update when loaded.
			private void OnLoaded(object sender, RoutedEventArgs e)
			{
				IsReadOnlyChanged(null, null);
			}

			private void IsReadOnlyChanged(object sender, EventArgs e)
			{
				if (!IsLoaded)
				{
					return;
				}

				// The first visual child is the root of the hull's template, that is, the hosted
				// editor view. Its background is forced to white, and its
				// PropertyGridEditorViewModel, if it has one, receives the hull's current
				// IsReadOnly value.
				var editor = VisualTreeHelper.GetChild(this, 0) as FrameworkElement;

				var editorAsControl = editor as Control;
				if (editorAsControl != null)
				{
					editorAsControl.Background = Brushes.White;
				}

				var viewModel = editor != null ? editor.DataContext as PropertyGridEditorViewModel : null;
				if (viewModel != null)
				{
					viewModel.IsReadOnly = IsReadOnly;
				}
			}
		}
	}
}
