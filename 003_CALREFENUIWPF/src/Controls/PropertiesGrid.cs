/*
 * Lays out a property row as a seven-column grid: label, spacer, editor, error spacer, error
 * marker, description spacer and a star-sized description column. The constructor gives each
 * column a starting size, and once the grid gets a visual parent those sizes are replaced by
 * one-way bindings. Inside a PropertyEditorView the bindings read that view's width properties, so
 * every row under one view follows the same settings; elsewhere each size comes from its own theme
 * resource key. The label, editor and error columns also carry shared size groups, so grids under
 * a common size scope can line up.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CALREFEN.Extensions;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.PropertyEditor.View;
using CALREFEN.UI.WPF.Theming;

namespace CALREFEN.UI.WPF.Controls;

/// <summary>
/// Columns are addressed by index in OnVisualParentChanged, so inserting, removing or reordering a
/// column in the constructor means renumbering every binding there as well.
/// </summary>
public class PropertiesGrid : Grid
{
    private DependencyPropertyChangeNotifier _foo;
    
    /// <summary>
    /// Starting sizes hold only until the grid gets a parent: the description column takes all
    /// leftover width as 1* with a 200 minimum, and the error spacer starts at 0 so the error
    /// marker sits right after the editor.
    /// </summary>
    public PropertiesGrid()
    {
        // Auto width with a 100 minimum lets the label column grow to its widest label, and inside
        // a shared size scope every grid using the LabelColumn group takes that same width.
        ColumnDefinitions.Add(new ColumnDefinition { SharedSizeGroup = "LabelColumn", Width = GridLength.Auto, MinWidth = 100 });  // Label column
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });  // Editor spacing column
        ColumnDefinitions.Add(new ColumnDefinition { SharedSizeGroup = "EditorColumn", Width = new GridLength(400) });  // Primary editor column
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });  // Error spacing column
        ColumnDefinitions.Add(new ColumnDefinition { SharedSizeGroup = "ErrorColumn", Width = new GridLength(26) });  // Editor error column
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });  // Property description spacing column
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 200 });  // Property description column
    }

    /// <summary>
    /// Rebinds the column sizes each time the grid moves to a new visual parent, because where the
    /// sizes come from depends on which ancestors exist at that moment.
    /// </summary>
    protected override void OnVisualParentChanged(DependencyObject oldParent)
    {
        base.OnVisualParentChanged(oldParent);

        // Nearest PropertyEditorView above the grid, or null when the grid is not inside one.
        var propertyEditorView = this.EnumerateAncestors().OfType<PropertyEditorView>().FirstOrDefault();
        if (propertyEditorView != null)
        {
            _foo = new DependencyPropertyChangeNotifier(propertyEditorView, PropertyEditorView.EditorColumnMaxWidthProperty);
            _foo.ValueChanged += _foo_ValueChanged;
            
            // OneWay lets the view push new widths to all of its grids while nothing written to a
            // column flows back; Source is set explicitly so the path resolves on the view and not
            // on the DataContext.
            ColumnDefinitions[0].SetBinding(ColumnDefinition.WidthProperty, new Binding($@"{nameof(PropertyEditorView.LabelColumnWidth)}") { Source = propertyEditorView, Mode = BindingMode.OneWay });
            ColumnDefinitions[0].SetBinding(ColumnDefinition.MinWidthProperty, new Binding($@"{nameof(PropertyEditorView.LabelColumnMinWidth)}") { Source = propertyEditorView, Mode = BindingMode.OneWay });
            ColumnDefinitions[1].SetBinding(ColumnDefinition.WidthProperty, new Binding($@"{nameof(PropertyEditorView.EditorSpacingColumnWidth)}") { Source = propertyEditorView, Mode = BindingMode.OneWay });
            ColumnDefinitions[2].SetBinding(ColumnDefinition.WidthProperty, new Binding($@"{nameof(PropertyEditorView.EditorColumnWidth)}") { Source = propertyEditorView, Mode = BindingMode.OneWay });
            ColumnDefinitions[2].SetBinding(ColumnDefinition.MaxWidthProperty, new Binding($@"{nameof(PropertyEditorView.EditorColumnMaxWidth)}") { Source = propertyEditorView, Mode = BindingMode.OneWay });
            ColumnDefinitions[3].SetBinding(ColumnDefinition.WidthProperty, new Binding($@"{nameof(PropertyEditorView.ErrorSpacingColumnWidth)}") { Source = propertyEditorView, Mode = BindingMode.OneWay });
            ColumnDefinitions[4].SetBinding(ColumnDefinition.WidthProperty, new Binding($@"{nameof(PropertyEditorView.ErrorColumnWidth)}") { Source = propertyEditorView, Mode = BindingMode.OneWay });
            ColumnDefinitions[5].SetBinding(ColumnDefinition.WidthProperty, new Binding($@"{nameof(PropertyEditorView.DescriptionSpacingColumnWidth)}") { Source = propertyEditorView, Mode = BindingMode.OneWay });
            ColumnDefinitions[6].SetBinding(ColumnDefinition.WidthProperty, new Binding($@"{nameof(PropertyEditorView.DescriptionColumnWidth)}") { Source = propertyEditorView, Mode = BindingMode.OneWay });
            ColumnDefinitions[6].SetBinding(ColumnDefinition.MinWidthProperty, new Binding($@"{nameof(PropertyEditorView.DescriptionColumnMinWidth)}") { Source = propertyEditorView, Mode = BindingMode.OneWay });

            if (DataContext?.GetType().Name.Contains("Tag") == true)
            {
                System.Console.WriteLine(ColumnDefinitions[2].MaxWidth);
            }
        }
        else
        {
            // Without a PropertyEditorView ancestor, each sized property is looked up under its
            // own theme key, matching the view bindings above column for column.
            ColumnDefinitions[0].SetBinding(ColumnDefinition.WidthProperty, new ThemeLookupExtension(@"PropertiesGridLabelColumnWidth"));
            ColumnDefinitions[0].SetBinding(ColumnDefinition.MinWidthProperty, new ThemeLookupExtension(@"PropertiesGridLabelColumnMinWidth"));
            ColumnDefinitions[1].SetBinding(ColumnDefinition.WidthProperty, new ThemeLookupExtension(@"PropertiesGridEditorSpacingColumnWidth"));
            ColumnDefinitions[2].SetBinding(ColumnDefinition.WidthProperty, new ThemeLookupExtension(@"PropertiesGridEditorColumnWidth"));
            ColumnDefinitions[2].SetBinding(ColumnDefinition.MaxWidthProperty, new ThemeLookupExtension(@"PropertiesGridEditorColumnMaxWidth"));
            ColumnDefinitions[3].SetBinding(ColumnDefinition.WidthProperty, new ThemeLookupExtension(@"PropertiesGridErrorSpacingColumnWidth"));
            ColumnDefinitions[4].SetBinding(ColumnDefinition.WidthProperty, new ThemeLookupExtension(@"PropertiesGridErrorColumnWidth"));
            ColumnDefinitions[5].SetBinding(ColumnDefinition.WidthProperty, new ThemeLookupExtension(@"PropertiesGridDescriptionSpacingColumnWidth"));
            ColumnDefinitions[6].SetBinding(ColumnDefinition.WidthProperty, new ThemeLookupExtension(@"PropertiesGridDescriptionColumnWidth"));
            ColumnDefinitions[6].SetBinding(ColumnDefinition.MinWidthProperty, new ThemeLookupExtension(@"PropertiesGridDescriptionColumnMinWidth"));
        }
    }

    private void _foo_ValueChanged(object? sender, System.EventArgs e)
    {
        if (DataContext?.GetType().Name.Contains("Tag") == true)
        {
            System.Console.WriteLine(ColumnDefinitions[2].MaxWidth);
        }
    }
}
