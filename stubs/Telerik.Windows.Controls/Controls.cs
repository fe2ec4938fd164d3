// Stand-in for the Telerik WPF controls (not served here): only the members the project calls.
// The controls are plain WPF controls; charts and the property grid draw nothing of their own.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.ChartView")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Charting")]

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadButton : Button
    {
    }

    public class RadTreeView : TreeView
    {
        public static new readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(RadTreeView),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public RadTreeView()
        {
            // The tree's own selection is copied into SelectedItem, but setting SelectedItem from
            // code or a binding selects no item here, whereas Telerik's RadTreeView selects the
            // matching item.
            SelectedItemChanged += (s, e) => SelectedItem = e.NewValue;
        }

        public new object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }
    }

    public class RadTreeViewItem : TreeViewItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }
    }

    /// <summary>
    /// Context menu that raises Opening before it opens (handling it keeps the menu closed) and
    /// ItemClick when an item is clicked.
    /// </summary>
    public class RadContextMenu : ContextMenu
    {
        public static readonly RoutedEvent OpeningEvent =
            EventManager.RegisterRoutedEvent(nameof(Opening), RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadContextMenu));

        public static readonly RoutedEvent ItemClickEvent =
            EventManager.RegisterRoutedEvent(nameof(ItemClick), RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadContextMenu));

        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu),
                                                new PropertyMetadata(null, (d, e) => ((FrameworkElement)d).ContextMenu = (ContextMenu)e.NewValue));

        public RadContextMenu()
        {
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler((s, e) => RaiseEvent(new RadRoutedEventArgs(ItemClickEvent, e.OriginalSource))));
        }

        public event EventHandler<RadRoutedEventArgs> Opening
        {
            add => AddHandler(OpeningEvent, value);
            remove => RemoveHandler(OpeningEvent, value);
        }

        public event EventHandler<RadRoutedEventArgs> ItemClick
        {
            add => AddHandler(ItemClickEvent, value);
            remove => RemoveHandler(ItemClickEvent, value);
        }

        public static RadContextMenu GetContextMenu(DependencyObject element)
        {
            return (RadContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, RadContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadMenuItem();
        }

        /// <summary>
        /// Opening is raised only after the popup has opened, and a handled Opening closes it
        /// again, while Telerik's RadContextMenu raises Opening before the menu is shown.
        /// </summary>
        protected override void OnOpened(RoutedEventArgs e)
        {
            var args = new RadRoutedEventArgs(OpeningEvent, this);
            RaiseEvent(args);
            if (args.Handled)
            {
                IsOpen = false;
                return;
            }

            base.OnOpened(e);
        }
    }

    /// <summary>
    /// Item of a RadContextMenu; IsSeparator draws it as a separator line.
    /// </summary>
    public class RadMenuItem : MenuItem
    {
        public static readonly DependencyProperty IsSeparatorProperty =
            DependencyProperty.Register(nameof(IsSeparator), typeof(bool), typeof(RadMenuItem), new PropertyMetadata(false, IsSeparatorChanged));

        private static readonly ControlTemplate SeparatorTemplate =
            new ControlTemplate(typeof(RadMenuItem)) { VisualTree = new FrameworkElementFactory(typeof(Separator)) };

        public bool IsSeparator
        {
            get => (bool)GetValue(IsSeparatorProperty);
            set => SetValue(IsSeparatorProperty, value);
        }

        private static void IsSeparatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                d.SetValue(TemplateProperty, SeparatorTemplate);
            else
                d.ClearValue(TemplateProperty);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadMenuItem();
        }
    }

    public enum RenderMode
    {
        Hierarchical,
        Flat
    }

    /// <summary>
    /// Property grid: lists the properties of Item, each through a PropertyDefinition that
    /// AutoGeneratingPropertyDefinition may change or cancel.
    /// </summary>
    public class RadPropertyGrid : ItemsControl
    {
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register(nameof(Item), typeof(object), typeof(RadPropertyGrid), new PropertyMetadata(null, (d, e) => ((RadPropertyGrid)d).Generate()));

        public static readonly DependencyProperty LabelColumnWidthProperty =
            DependencyProperty.Register(nameof(LabelColumnWidth), typeof(GridLength), typeof(RadPropertyGrid), new PropertyMetadata(GridLength.Auto));

        public event EventHandler<Data.PropertyGrid.AutoGeneratingPropertyDefinitionEventArgs> AutoGeneratingPropertyDefinition;

        public object Item
        {
            get => GetValue(ItemProperty);
            set => SetValue(ItemProperty, value);
        }

        public GridLength LabelColumnWidth
        {
            get => (GridLength)GetValue(LabelColumnWidthProperty);
            set => SetValue(LabelColumnWidthProperty, value);
        }

        /// <summary>
        /// These settings are only stored and nothing here reads them, while Telerik's property
        /// grid uses them for its sort and group buttons, search box, field indicators, grouping
        /// and render mode.
        /// </summary>
        public Visibility SortAndGroupButtonsVisibility { get; set; }
        public Visibility SearchBoxVisibility { get; set; }
        public Visibility FieldIndicatorVisibility { get; set; }
        public bool IsGrouped { get; set; }
        public RenderMode RenderMode { get; set; }

        private void Generate()
        {
            var definitions = new List<Data.PropertyGrid.PropertyDefinition>();
            if (Item != null)
            {
                foreach (System.ComponentModel.PropertyDescriptor descriptor in System.ComponentModel.TypeDescriptor.GetProperties(Item))
                {
                    var definition = new Data.PropertyGrid.PropertyDefinition(descriptor, Item);
                    var args = new Data.PropertyGrid.AutoGeneratingPropertyDefinitionEventArgs(definition);
                    AutoGeneratingPropertyDefinition?.Invoke(this, args);
                    if (!args.Cancel)
                        definitions.Add(definition);
                }
            }

            // The definitions become plain items of this ItemsControl, so no label column and no
            // editors are built, unlike Telerik's RadPropertyGrid, which shows each property with
            // its label and editor.
            ItemsSource = definitions;
        }
    }

    public static class LocalizationManager
    {
        public static LocalizationManagerInstance Manager { get; set; } = new LocalizationManagerInstance();
    }

    public class LocalizationManagerInstance
    {
        /// <summary>
        /// Only stored here, whereas Telerik uses it to choose the language of the controls'
        /// built-in strings.
        /// </summary>
        public CultureInfo Culture { get; set; }
    }

    public static class VisualTreeExtensions
    {
        /// <summary>
        /// All visual descendants of the element of type T.
        /// </summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T match)
                    yield return match;
                foreach (var descendant in child.ChildrenOfType<T>())
                    yield return descendant;
            }
        }

        /// <summary>
        /// The nearest visual ancestor of the element of type T, or null.
        /// </summary>
        public static T GetVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var parent = VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is T match)
                    return match;
            }

            return null;
        }
    }

    /// <summary>
    /// The theme a control is drawn with: an attached value the stand-in only stores.
    /// </summary>
    public static class StyleManager
    {
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.RegisterAttached("Theme", typeof(object), typeof(StyleManager), new PropertyMetadata(null));

        /// <summary>
        /// The theme applied where a control sets none.
        /// </summary>
        public static object ApplicationTheme { get; set; }

        public static object GetTheme(DependencyObject element) => element.GetValue(ThemeProperty);

        public static void SetTheme(DependencyObject element, object value) => element.SetValue(ThemeProperty, value);
    }
}

namespace Telerik.Windows.Controls.Data.PropertyGrid
{
    public class PropertyDefinition : FrameworkContentElement
    {
        public PropertyDefinition(System.ComponentModel.PropertyDescriptor descriptor, object instance)
        {
            SourceProperty = new ItemPropertyInfo(descriptor);
            DisplayName = descriptor.DisplayName;
            GroupName = descriptor.Category;
            Description = descriptor.Description;
            DataContext = instance;
        }

        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register(nameof(Visibility), typeof(Visibility), typeof(PropertyDefinition), new PropertyMetadata(Visibility.Visible));

        public Visibility Visibility
        {
            get => (Visibility)GetValue(VisibilityProperty);
            set => SetValue(VisibilityProperty, value);
        }

        public ItemPropertyInfo SourceProperty { get; }
        public string DisplayName { get; set; }
        public string GroupName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nothing here applies EditorTemplate, while Telerik's property grid uses it as the
        /// property's editor.
        /// </summary>
        public DataTemplate EditorTemplate { get; set; }
    }

    public class ItemPropertyInfo
    {
        public ItemPropertyInfo(System.ComponentModel.PropertyDescriptor descriptor)
        {
            Descriptor = descriptor;
        }

        public System.ComponentModel.PropertyDescriptor Descriptor { get; }
    }

    public class AutoGeneratingPropertyDefinitionEventArgs : EventArgs
    {
        public AutoGeneratingPropertyDefinitionEventArgs(PropertyDefinition propertyDefinition)
        {
            PropertyDefinition = propertyDefinition;
        }

        public PropertyDefinition PropertyDefinition { get; }
        public bool Cancel { get; set; }
    }
}

namespace Telerik.Windows.Controls.PropertyGrid
{
    // The property grid's editor view models import this namespace.
}

namespace Telerik.Windows.Controls.ColorEditor
{
    public enum ColorMode
    {
        RGB,
        HSV,
        CMYK
    }
}
