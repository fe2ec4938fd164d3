/*
 * Places a property details popup beside a property list so that it opens toward the roomier half
 * of the window, with its arrow lined up on the selected row. On load it finds the popup's content
 * control by its Tag and hooks that control's LayoutUpdated event. Each layout pass then reads the
 * nearest ancestor flagged with the attached IsPopupAlignmentContainer property and uses it to
 * choose the horizontal side; the selected row decides the vertical clamp and the arrow offset.
 * Vertical scrolling or a viewport resize hides the popup through its view model's IsVisible flag.
 */
using CALREFEN.UI.WPF.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using CALREFEN.Toolkit.Extensions;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;
using CALREFEN.UI.WPF.Views;
using static CALREFEN.UI.WPF.TypeConversion.WindowsTypeConversions;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

using Math = System.Math;

/// <summary>
/// Interaction logic for PropertyEditorWithDetailsPopupView.xaml
/// </summary>
public partial class PropertyEditorWithDetailsPopupView : UserControl
{
    public PropertyEditorWithDetailsPopupView()
    {
        InitializeComponent();

        ScrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
        Loaded += OnLoaded;
    }

    private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (this.PopupControl.DataContext is PropertyDetailsPopupViewModel propertyDetailsPopupVM)
        {
            // Only vertical scrolling and viewport size changes close the popup; a purely
            // horizontal scroll leaves it open.
            if (e.VerticalChange != 0 || e.ViewportHeightChange != 0 || e.ViewportWidthChange != 0)
            {
                propertyDetailsPopupVM.IsVisible = false;
            }
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        // The content control is looked up by Tag once the tree is loaded. If none matches, the
        // layout handler is never attached and the popup keeps its XAML placement.
        var contentControl = PopupControl
            .EnumerateDescendantsDepthFirst()
            .OfType<ContentControl>()
            .FirstOrDefault(x => Equals(x.Tag, "PropertyDetailsPopupContentControl"));

        if (contentControl != null)
        {
            contentControl.LayoutUpdated += OnContentLayoutUpdated;
        }
    }

    /// <summary>
    /// Guards against a nested LayoutUpdated call while this handler is still setting layout
    /// properties.
    /// </summary>
    private bool _handlingLayoutUpdated;

    private void OnContentLayoutUpdated(object sender, EventArgs eventArgs)
    {
        if (_handlingLayoutUpdated)
        {
            return;
        }

        // Nothing is placed while no property is selected or the popup is hidden.
        if (this.PopupControl.DataContext is not PropertyDetailsPopupViewModel propertyDetailsPopupVM || propertyDetailsPopupVM.Property == null || !propertyDetailsPopupVM.IsVisible)
        {
            return;
        }

        // The nearest flagged ancestor is measured in window coordinates. Without such an ancestor
        // or a hosting Window, no placement happens.
        var browsePopupControlCenterControl = this.EnumerateAncestors()
            .OfType<FrameworkElement>()
            .FirstOrDefault(GetIsPopupAlignmentContainer);

        var window = browsePopupControlCenterControl?
            .EnumerateAncestors()
            .OfType<Window>()
            .FirstOrDefault();

        if (window == null)
        {
            return;
        }

        _handlingLayoutUpdated = true;

        // Example: the container's center is at x=300 in a window 1000 wide, so 300 < 500. The
        // popup is then anchored at Canvas.Left 0 and grows right, with its arrow docked left and
        // its opening slide starting from -10.
        if (TypeConversion.WindowsTypeConversions.CreateCalrefenRect(browsePopupControlCenterControl!.TransformToAncestor(window).TransformBounds(new Rect(0, 0, browsePopupControlCenterControl.ActualWidth, browsePopupControlCenterControl.ActualHeight))).Center().X
            < window.ActualWidth / 2)
        {
            // Let popup spread to the right.
            PopupCanvas.HorizontalAlignment = HorizontalAlignment.Right;
            PopupControl.SetValue(Canvas.LeftProperty, 0d);
            PopupControl.ClearValue(Canvas.RightProperty);
            PopupControl.ArrowDock = Dock.Left;
            PopupControl.OpenTransitionStartOffset = new Point(-10, 0);
        }
        else
        {
            // Let popup spread to the left.
            PopupCanvas.HorizontalAlignment = HorizontalAlignment.Left;
            PopupControl.SetValue(Canvas.RightProperty, 0d);
            PopupControl.ClearValue(Canvas.LeftProperty);
            PopupControl.ArrowDock = Dock.Right;
            PopupControl.OpenTransitionStartOffset = new Point(10, 0);
        }

        // ContainerFromItem returns null when the row has no generated container, for example when
        // it is virtualized away. Vertical placement is then left as it was.
        if (PropertyList.ItemContainerGenerator.ContainerFromItem(propertyDetailsPopupVM.Property) is ListViewItem selectedPropertyItem)
        {
            var selectedPropertyItemBounds = TypeConversion.WindowsTypeConversions.CreateCalrefenRect(selectedPropertyItem.TransformToAncestor(this).TransformBounds(new Rect(0, 0, selectedPropertyItem.ActualWidth, selectedPropertyItem.ActualHeight)));

            // For a row in the upper half, the popup is centered on the row but its top is clamped
            // at -60. Example: row center 30 and popup height 200 give 30-100 = -70, so the top
            // becomes -60. The delta is then 10 and the arrow margin is 100-10 = 90, which matches
            // the row's offset from the popup's top.
            if (selectedPropertyItemBounds.Center().Y < ActualHeight / 2)
            {
                // Let popup spread to the bottom.
                double popupTopTarget = Math.Max(selectedPropertyItemBounds.Center().Y - PopupControl.ActualHeight / 2, -60);
                double popupTopDelta = Math.Max(0, popupTopTarget - (selectedPropertyItemBounds.Center().Y - PopupControl.ActualHeight / 2));

                PopupControl.SetValue(Canvas.TopProperty, popupTopTarget);

                PopupControl.ArrowMargin = new Thickness(0, PopupControl.ActualHeight / 2 - popupTopDelta, 0, 0);
            }
            else
            {
                // Let popup spread to the top.
                double popupBottomTarget = Math.Min(selectedPropertyItemBounds.Center().Y + PopupControl.ActualHeight / 2, ActualHeight + 20);
                // For a row in the lower half, the bottom is clamped at ActualHeight+20. Example:
                // ActualHeight 400, row center 380 and popup height 200 give min(480, 420) = 420.
                // The delta is -60, the top becomes 220 and the arrow margin is 160, which is
                // 380-220.
                double popupBottomDelta = Math.Min(0, popupBottomTarget - (selectedPropertyItemBounds.Center().Y + PopupControl.ActualHeight / 2));

                PopupControl.SetValue(Canvas.TopProperty, popupBottomTarget - PopupControl.ActualHeight);

                PopupControl.ArrowMargin = new Thickness(0, PopupControl.ActualHeight / 2 - popupBottomDelta, 0, 0);
            }
        }

        _handlingLayoutUpdated = false;
    }

    /// <summary>
    /// Attached bool flag, false by default. Setting it on an element makes that element the
    /// horizontal reference for popup placement.
    /// </summary>
    public static readonly DependencyProperty IsPopupAlignmentContainerProperty = DependencyProperty.RegisterAttached(
        "IsPopupAlignmentContainer",
        typeof(bool),
        typeof(PropertyEditorWithDetailsPopupView),
        new PropertyMetadata(false));

    public static void SetIsPopupAlignmentContainer(FrameworkElement fwe, bool value)
    {
        fwe.SetValue(IsPopupAlignmentContainerProperty, value);
    }

    public static bool GetIsPopupAlignmentContainer(FrameworkElement fwe)
    {
        return (bool)fwe.GetValue(IsPopupAlignmentContainerProperty);
    }
}
