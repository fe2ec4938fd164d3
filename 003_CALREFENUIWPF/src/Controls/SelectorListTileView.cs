/*
 * ItemsControl that wraps its items in SelectorListTileViewItem containers and styles them through
 * a nested style selector. Items of type EditableListAddCommandItemViewModel get
 * AddItemContainerStyle, falling back to DefaultItemContainerStyle when that is null; all other
 * items get DefaultItemContainerStyle.
 */
using System.Windows;
using System.Windows.Controls;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.Controls;

public class SelectorListTileView : ItemsControl
{
    public static readonly DependencyProperty DefaultItemContainerStyleProperty = DependencyProperty.Register(@"DefaultItemContainerStyle", typeof(Style), typeof(SelectorListTileView));
    public static readonly DependencyProperty AddItemContainerStyleProperty = DependencyProperty.Register(@"AddItemContainerStyle", typeof(Style), typeof(SelectorListTileView));
		
    public Style DefaultItemContainerStyle
    {
        get => (Style)GetValue(DefaultItemContainerStyleProperty);
        set => SetValue(DefaultItemContainerStyleProperty, value);
    }

    public Style AddItemContainerStyle
    {
        get => (Style)GetValue(AddItemContainerStyleProperty);
        set => SetValue(AddItemContainerStyleProperty, value);
    }

    /// <inheritdoc />
    protected override DependencyObject GetContainerForItemOverride()
    {
        // Called for items that are not their own container; by the base ItemsControl rule, items
        // that are already UI elements are shown as they are.
        return new SelectorListTileViewItem();
    }

    class SelectorListTileViewItemContainerStyleSelector : StyleSelector
    {
        private readonly SelectorListTileView _tileView;

        public SelectorListTileViewItemContainerStyleSelector(SelectorListTileView tileView)
        {
            _tileView = tileView;
        }

        /// <inheritdoc />
        public override Style? SelectStyle(object item, DependencyObject container)
        {
            // Both styles are read only when a container is prepared, so changing either property
            // later does not restyle containers already created.
            if (item is EditableListAddCommandItemViewModel)
            {
                return _tileView.AddItemContainerStyle ?? _tileView.DefaultItemContainerStyle;
            }
            return _tileView.DefaultItemContainerStyle;
        }
    }
    
    public SelectorListTileView()
    {
        // WPF ignores a style selector while ItemContainerStyle is set, so setting
        // ItemContainerStyle on this control bypasses both style properties.
        ItemContainerStyleSelector = new SelectorListTileViewItemContainerStyleSelector(this);
    }
    
    static SelectorListTileView()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectorListTileView), new FrameworkPropertyMetadata(typeof(SelectorListTileView)));
    }
}
