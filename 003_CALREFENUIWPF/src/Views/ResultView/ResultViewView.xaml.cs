/*
 * Handles mouse input for a grid of result items, converting pointer positions into model cell
 * coordinates by scaling with the view model's Columns and Rows over the control's actual size. A
 * left press records the anchor, clears the selection on background, or selects the clicked cell
 * and later forwards the press to a move thumb so dragging can start at once. Moving past the
 * system drag distance after a press on background or an empty item starts rubberband selection
 * from the anchor, and releasing the button ends it. The DraggedItemView property switches every
 * item between drag-and-drop states.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CALREFEN.UI.WPF.Extensions;
using ResultViewItemDndState = CALREFEN.UI.WPF.ViewModels.ResultView.ResultViewItemDndState;
using ResultViewItemViewModel = CALREFEN.UI.WPF.ViewModels.ResultView.ResultViewItemViewModel;
using ResultViewViewModel = CALREFEN.UI.WPF.ViewModels.ResultView.ResultViewViewModel;
using System.Linq;
using System.Windows.Threading;

namespace CALREFEN.UI.WPF.Views.ResultView;

using Math = System.Math;

public partial class ResultViewView : UserControl
{
    /// <summary>
    /// Setting an element starts drag mode; setting it back to null ends it.
    /// </summary>
    public static readonly DependencyProperty DraggedItemViewProperty =
        DependencyProperty.Register("DraggedItemView", typeof(FrameworkElement), typeof(ResultViewView),
            new PropertyMetadata(null, OnDraggedItemViewPropertyChanged));

    private static void OnDraggedItemViewPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ResultViewView view = (ResultViewView)d;
        FrameworkElement oldItem = (FrameworkElement)e.OldValue;
        FrameworkElement newItem = (FrameworkElement)e.NewValue;

        if (newItem != null)
        {
            // A z-index of 100 draws the dragged element above lower-indexed siblings in its
            // panel.
            newItem.SetValue(Panel.ZIndexProperty, 100);

            // The element's DataContext must be a ResultViewItemViewModel or the cast throws.
            ResultViewItemViewModel itemModel = (ResultViewItemViewModel)newItem.DataContext;
            itemModel.DndState = ResultViewItemDndState.Dragging;

            ResultViewViewModel viewModel = itemModel.View;

            viewModel.IsSelectingEnabled = false;
            viewModel.AddEmptyCellsFor(itemModel);

            // Every item except the dragged one becomes a valid drop target.
            foreach (ResultViewItemViewModel item in viewModel.Items.Where(x => x != itemModel))
            {
                item.DndState = ResultViewItemDndState.ValidTarget;
            }
        }
        else if (oldItem != null)
        {
            oldItem.ClearValue(Panel.ZIndexProperty);

            // Unlike the start branch, this reads this view's own DataContext, which must be a
            // ResultViewViewModel.
            ResultViewViewModel viewModel = (ResultViewViewModel)view.DataContext;
            viewModel.IsSelectingEnabled = true;

            // Resets all items, the dragged one included.
            foreach (ResultViewItemViewModel item in viewModel.Items)
            {
                item.DndState = ResultViewItemDndState.None;
            }
        }
    }

    public FrameworkElement DraggedItemView
    {
        get => (FrameworkElement)GetValue(DraggedItemViewProperty);
        set => SetValue(DraggedItemViewProperty, value);
    }

    /// <summary>
    /// _clickPos is in model cell units and _clickMousePos in pixels relative to this control: at
    /// width 600 with 6 columns, a click at X 250 gives 2.5.
    /// </summary>
    private Point _clickPos = new Point();
    private Point _clickMousePos = new Point();
    private bool _rubberbandSelect = false;
    /// <summary>
    /// Armed on a press over no item or an empty item; promoted to _rubberbandSelect once the mouse
    /// moves far enough.
    /// </summary>
    private bool _mayRubberbandSelect = false;

    public ResultViewView()
    {
        InitializeComponent();
    }

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        if (DataContext is not ResultViewViewModel viewModel)
        {
            return;
        }

        Point clickMousePos = e.GetPosition(this);
        _clickPos = new Point(
            clickMousePos.X * viewModel.Columns / ActualWidth,
            clickMousePos.Y * viewModel.Rows / ActualHeight);
        _clickMousePos = clickMousePos;

        ResultViewItemViewModel clickedItem = GetItemAtMousePos();
        // A press on a thumb is left to the thumb, and the rubberband flags keep their previous
        // values.
        if ((e.OriginalSource as DependencyObject)?.FirstAncestorOrSelf<Thumb>() != null)
        {
            return;
        }

        _rubberbandSelect = false;

        // Only allow to rubberband select if we did not click on an item, or on an empty item.
        _mayRubberbandSelect = clickedItem == null || clickedItem.IsEmpty;
        // Presses on buttons leave the selection unchanged, although the rubberband flag set just
        // above still applies.
        if ((e.OriginalSource as DependencyObject)?.FirstAncestorOrSelf<ButtonBase>() != null)
        {
            return;
        }

        if (clickedItem == null)
        {
            // Pressed on background..
            // We cannot select the actual background, as that scales with the window!
            // If you apply a margin it is no longer notified of left-clicks for some reason.
            // So we need to check in what cell our mouse is.
            viewModel.ClearSelection();
        }
        else
        {
            // Reselects only when the clicked item is not already selected; equal start and end
            // select the single cell under the click.
            if (viewModel.CellsSelectionDetails == null || viewModel.CellsSelectionDetails.SelectedItem != clickedItem)
            {
                viewModel.SelectRange(_clickPos, _clickPos);

                if (!clickedItem.IsEmpty)
                {
                    // A new item was selected, which changed the CellsSelectionDetails..
                    // This will cause the items control to be regenerated, so we need to wait until that has happened.
                    // We can raise a DispatcherPriority.Render action to wait until after that, and at that time the selected view
                    // item will be regenerated as well.
                    void moveDragSelectStart()
                    {
                        // Takes the first MoveViewItemThumb found depth-first; if none exists,
                        // nothing is raised.
                        MoveViewItemThumb thumb = this.EnumerateDescendantsDepthFirst()
                            .OfType<MoveViewItemThumb>()
                            .FirstOrDefault();
                        if (thumb != null)
                        {
                            // Reuses the original event args, retargeted as a mouse-down, so the
                            // thumb handles it like an ordinary press.
                            e.RoutedEvent = MouseDownEvent;
                            thumb.RaiseEvent(e);
                        }
                    }

                    Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action) moveDragSelectStart);
                }
            }
        }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (DataContext is not ResultViewViewModel viewModel)
        {
            return;
        }

        if (e.LeftButton == MouseButtonState.Pressed && _mayRubberbandSelect)
        {
            Point clickMousePos = e.GetPosition(this);
            // Promotion happens once either axis reaches the system minimum drag distance; smaller
            // moves keep the press a plain click.
            if (Math.Abs(_clickMousePos.X - clickMousePos.X) >= SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(_clickMousePos.Y - clickMousePos.Y) >= SystemParameters.MinimumVerticalDragDistance)
            {
                _mayRubberbandSelect = false;
                _rubberbandSelect = true;
            }
        }

        if (e.LeftButton == MouseButtonState.Pressed && _rubberbandSelect)
        {
            Point clickMousePos = e.GetPosition(this);
            // The anchor stays at the press position and the selection runs to the current cell.
            Point pos = new Point(
                clickMousePos.X * viewModel.Columns / ActualWidth,
                clickMousePos.Y * viewModel.Rows / ActualHeight);

            viewModel.SelectRange(_clickPos, pos);
        }
        else
        {
            // Apparently we did not notice a mouse-up. Just reset..
            _rubberbandSelect = false;
        }
    }

    /// <summary>
    /// Releasing ends any rubberband gesture; the selection it made remains.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        _rubberbandSelect = false;
        _mayRubberbandSelect = false;
    }

    /// <summary>
    /// Reads the live pointer position, so it works outside mouse events; returns (0, 0) without a
    /// view model, and before layout a zero ActualWidth or ActualHeight gives infinite or NaN
    /// coordinates rather than an exception.
    /// </summary>
    public Point GetModelPosAtMousePos()
    {
        if (DataContext is not ResultViewViewModel viewModel)
        {
            return default;
        }

        Point viewPos = Mouse.GetPosition(this);
        return new Point(viewPos.X * viewModel.Columns / ActualWidth, viewPos.Y * viewModel.Rows / ActualHeight);
    }

    /// <summary>
    /// Uses the same mapping as GetModelPosAtMousePos and returns null without a view model.
    /// </summary>
    public ResultViewItemViewModel GetItemAtMousePos()
    {
        if (DataContext is not ResultViewViewModel viewModel)
        {
            return null;
        }

        Point viewPos = Mouse.GetPosition(this);
        Point modelPos = new Point(
            viewPos.X * viewModel.Columns / ActualWidth,
            viewPos.Y * viewModel.Rows / ActualHeight);

        return viewModel.GetItemAt(modelPos);
    }
}
