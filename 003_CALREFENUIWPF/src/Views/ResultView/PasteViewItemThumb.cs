/*
 * Lets a clipboard item be dragged from its list onto the result grid and pasted there. SuperThumb
 * reports start, move and end. On start, an adorner and a translate transform are attached to the
 * result view's adorner layer. Each move shifts that transform. Once the pointer has passed the
 * system drag distance, each move also picks a drop: the item under the cursor, a selection
 * holding the cursor, or the largest empty block around the cursor. While IsActuallyDragging is
 * true, every grid item is marked as a valid target. On completion the item is pasted as a clone
 * and removed from its list, or only removed when WillBeDeleted is set.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using CALREFEN.Toolkit.Extensions;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.TypeConversion;
using CALREFEN.UI.WPF.ViewModels.ResultView;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;

namespace CALREFEN.UI.WPF.Views.ResultView;

using Math = System.Math;

public class PasteViewItemThumb : SuperThumb
{
    /// <summary>
    /// Turns true once movement passes the system drag distance and is set back to false when that
    /// drag completes; its change callback updates the drop state of every grid item.
    /// </summary>
    public static readonly DependencyProperty IsActuallyDraggingProperty =
        DependencyProperty.Register(nameof(IsActuallyDragging), typeof(bool), typeof(PasteViewItemThumb), new(false, OnIsActuallyDraggingPropertyChanged));

    /// <summary>
    /// When true at the end of a real, uncancelled drag, the item is removed from its list with no
    /// paste; it returns to its default after every completed real drag.
    /// </summary>
    public static readonly DependencyProperty WillBeDeletedProperty =
        DependencyProperty.Register(nameof(WillBeDeleted), typeof(bool), typeof(PasteViewItemThumb), new(false));

    /// <summary>
    /// Set on each real drag move to whether the cursor has neither a target item nor a drop
    /// rectangle; it returns to its default after every completed real drag.
    /// </summary>
    public static readonly DependencyProperty WillBeCancelledProperty =
        DependencyProperty.Register(nameof(WillBeCancelled), typeof(bool), typeof(PasteViewItemThumb), new(false));

    /// <summary>
    /// Read from DataContext whenever the visual parent changes; OnDragDelta and OnDragCompleted
    /// rely on it being set before a drag begins.
    /// </summary>
    private ResultViewEditorClipboardItemViewModel _model;

    // Drag stuff
    private AdornerLayer                 _adornerLayer;
    /// <summary>
    /// Created on each drag start and removed again in OnDragCompleted, together with the layer's
    /// transform.
    /// </summary>
    private PasteViewItemDragAdorner     _dragAdorner;
    /// <summary>
    /// Offset of the pointer from where the drag started; it is reset to zero on every drag start.
    /// </summary>
    private Vector                       _translation;
    private TranslateTransform           _thumbTranslationTransform;
    /// <summary>
    /// The current drop choice is an item, a cell rectangle, both or neither; it is compared on
    /// each move so the indicator only changes when the choice does.
    /// </summary>
    private ResultViewItemViewModel      _dropTarget;
    private Int32Rect?                   _dropRect;

    /// <summary>
    /// Walks up to the editor view and sets each item's DndState to ValidTarget while dragging and
    /// to None afterwards; nothing happens when no editor view model is found.
    /// </summary>
    private static void OnIsActuallyDraggingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var pasteViewItemThumb = (PasteViewItemThumb)d;
        var newIsDragging      = (bool)e.NewValue;

        var editorView = pasteViewItemThumb.FirstAncestor<ResultViewEditorView>();
        var viewModel  = (ResultViewEditorViewModel)editorView?.DataContext;
        if (viewModel == null)
            return;

        foreach (var itemViewModel in viewModel.View.Items)
            itemViewModel.DndState = newIsDragging ? ResultViewItemDndState.ValidTarget : ResultViewItemDndState.None;
    }

    public bool IsActuallyDragging
    {
        get => (bool)GetValue(IsActuallyDraggingProperty);
        set => SetValue(IsActuallyDraggingProperty, value);
    }
    
    public bool WillBeDeleted
    {
        get => (bool)GetValue(WillBeDeletedProperty);
        set => SetValue(WillBeDeletedProperty, value);
    }
    
    public bool WillBeCancelled
    {
        get => (bool)GetValue(WillBeCancelledProperty);
        set => SetValue(WillBeCancelledProperty, value);
    }

    /// <summary>
    /// Finds the first ResultViewView under the editor, depth-first, and adds the drag adorner to
    /// its adorner layer. It then gives that layer a fresh transform, which OnDragDelta moves. If
    /// either view is missing, the fields keep their old values.
    /// </summary>
    protected override void OnDragStarted()
    {
        var editorView = this.FirstAncestor<ResultViewEditorView>();
        if (editorView == null)
            return;

        var resultView = editorView.EnumerateVisualDescendantsDepthFirst().OfType<ResultViewView>().FirstOrDefault();
        if (resultView == null)
            return;

        _translation = default(Vector);
        _adornerLayer = AdornerLayer.GetAdornerLayer(resultView);
        _dragAdorner = new PasteViewItemDragAdorner(this);
        _adornerLayer.Add(_dragAdorner);
        _adornerLayer.RenderTransform = _thumbTranslationTransform = new TranslateTransform();
    }

    /// <summary>
    /// Follows the pointer and, once past the drag threshold, works out where a drop would land and
    /// publishes it as the view model's PreviewDropRect.
    /// </summary>
    protected override void OnDragDelta(Vector delta, Vector totalDelta)
    {
        var editorView = this.FirstAncestor<ResultViewEditorView>();
        if (editorView == null)
            return;

        var resultView = editorView.EnumerateVisualDescendantsDepthFirst().OfType<ResultViewView>().FirstOrDefault();
        var viewModel = (ResultViewViewModel)resultView?.DataContext;
        if (viewModel == null)
            return;

        // Calculate new translation
        _translation.X = totalDelta.X;
        _translation.Y = totalDelta.Y;

        // Movement of at least the system drag distance marks the drag as real.
        if (Math.Abs(_translation.X) >= SystemParameters.MinimumHorizontalDragDistance
            || Math.Abs(_translation.Y) >= SystemParameters.MinimumVerticalDragDistance)
            IsActuallyDragging = true;

        _thumbTranslationTransform.X = _translation.X;
        _thumbTranslationTransform.Y = _translation.Y;

        if (IsActuallyDragging)
        {
            // A non-empty item under the cursor becomes the target as is; otherwise a cell
            // rectangle is looked for.
            var newTarget = resultView.GetItemAtMousePos();
            Int32Rect? newDropRect = null;
            var modelPos = resultView.GetModelPosAtMousePos();
            
            // Dropping onto empty cell?
            if (newTarget == null || newTarget.IsEmpty)
            {
                // Check if cursor is over existing selection
                var calrefenModelPos = modelPos.CreateCalrefenPoint();
                // When the cursor lies inside an existing cell selection, the first selection that
                // contains it is used as the paste area, unchanged.
                if (viewModel.CellsSelection.Any(x => x.GetIntBounds().CreateCalrefenInt32Rect().Contains(calrefenModelPos)))
                {
                    newDropRect = viewModel.CellsSelection.Select(x => x.GetIntBounds()).FirstOrDefault(x => x.CreateCalrefenInt32Rect().Contains(calrefenModelPos));
                }
                else  // Create selection that will paste at mouse pos
                {
                    var optimalPasteSize = _model.GetOptimalPasteSize(viewModel.Columns, viewModel.Rows);
                    // Centres a block of the optimal paste size on the cursor and rounds its
                    // corner. With the cursor at (5.3, 2.0) and a 3x2 size, X = round(3.8) = 4 and
                    // Y = round(1.0) = 1, so the block covers columns 4–6 and rows 1–2.
                    var pasteSelectionRect = new Int32Rect((int)Math.Round(modelPos.X - optimalPasteSize.Width / 2d), (int)Math.Round(modelPos.Y - optimalPasteSize.Height / 2d), optimalPasteSize.Width, optimalPasteSize.Height);
                    
                    // Find largest empty rect of which the cursor is part of
                    var emptyCells = viewModel.GetEmptyCellsIn(pasteSelectionRect);
                    // Empty cells are stored relative to the block's corner. GetEmptyCellsIn must
                    // return only cells inside the block, or the indexing goes out of range.
                    var emptyRefArr = new bool[pasteSelectionRect.Width, pasteSelectionRect.Height];
                    foreach (var cell in emptyCells)
                        emptyRefArr[cell.Column - pasteSelectionRect.X, cell.Row - pasteSelectionRect.Y] = true;

                    // Search from max size down
                    var largestSize     = 0;
                    var optimalLargestRect = new Int32Rect();
                    var smallestDist    = double.MaxValue;
                    // Tries every size from the full block down, and every position of each size.
                    // A candidate must contain the cursor and be wholly empty. It wins if it is
                    // larger than the best so far, or equally large with its centre nearer the
                    // cursor. Sizes smaller than the best are skipped.
                    for (var width = pasteSelectionRect.Width; width >= 1; width--)
                    {
                        for (var height = pasteSelectionRect.Height; height >= 1; height--)
                        {
                            if (width * height < largestSize)  // Not possible anymore to find a larger rect
                                continue;
                            for (var x = 0; x <= pasteSelectionRect.Width - width; x++)
                            {
                                for (var y = 0; y <= pasteSelectionRect.Height - height; y++)
                                {
                                    var rect = new Rect(pasteSelectionRect.X + x, pasteSelectionRect.Y + y, width, height);
                                    if (!rect.Contains(modelPos))  // This empty rect does not contain mouse pos
                                        continue;

                                    // Check that all in rect are empty
                                    var allEmpty = true;
                                    for (var xx = 0; xx < width; xx++)
                                        for (var yy = 0; yy < height; yy++)
                                            if (!emptyRefArr[x + xx, y + yy])
                                            {
                                                allEmpty = false;
                                                break;
                                            }
                                    if (!allEmpty)
                                        continue;

                                    // Well, use this rect!
                                    var myMousePos = new Point(pasteSelectionRect.X + x + width / 2d, pasteSelectionRect.Y + y + height / 2d);
                                    // Distance from the cursor to the candidate's centre, used to
                                    // break ties between rectangles of equal area.
                                    var myDist = (modelPos - myMousePos).Length;
                                    // Example: two 2x1 candidates whose centres lie 0.5 and 1.2
                                    // from the cursor; the second is skipped because it is neither
                                    // larger nor nearer.
                                    if (width * height <= largestSize && !(myDist < smallestDist))  // Overlapping but not closest
                                        continue;
                                    smallestDist = myDist;
                                    largestSize = width * height;
                                    optimalLargestRect = new Int32Rect(pasteSelectionRect.X + x, pasteSelectionRect.Y + y, width, height);
                                }
                            }
                        }
                    }

                    // largestSize stays 0 when no empty rectangle holds the cursor, which leaves
                    // newDropRect null.
                    if (largestSize > 0)
                        newDropRect = optimalLargestRect;
                }
            }

            // Move drop indicator?
            if (newTarget != _dropTarget || newDropRect != _dropRect)
            {
                // The old target goes back to ValidTarget before the new one is marked
                // ActualTarget, so at most one item shows as the actual target.
                if (_dropTarget != null)
                     _dropTarget.DndState = ResultViewItemDndState.ValidTarget;

                _dropTarget = newTarget;
                _dropRect = newDropRect;

                if (_dropTarget != null)
                     _dropTarget.DndState = ResultViewItemDndState.ActualTarget;

                viewModel.PreviewDropRect = _dropRect;
            }

            // The drop counts as cancelled only when neither an item nor a rectangle was found.
            WillBeCancelled = newTarget == null && newDropRect == null;
        }
    }

    /// <summary>
    /// Removes the adorner and transforms. Then, only for a real drag that was not cancelled, it
    /// deletes or pastes the item. A press without enough movement returns before the preview, the
    /// drop state and the flags are touched.
    /// </summary>
    protected override void OnDragCompleted(bool cancel)
    {
        var editorView = this.FirstAncestor<ResultViewEditorView>();
        var viewModel = (ResultViewEditorViewModel)editorView?.DataContext;
        if (viewModel == null)
            return;

        RenderTransform = null;
        _thumbTranslationTransform = null;
        _adornerLayer.Remove(_dragAdorner);
        _adornerLayer.RenderTransform = null;
        _dragAdorner = null;
        _adornerLayer = null;

        if (!IsActuallyDragging)
            return;

        // Resetting this runs the change callback, which returns every item's DndState to None.
        IsActuallyDragging = false;

        if (!cancel)
        {
            if (WillBeDeleted)
            {
                _model.List.Items.Remove(_model);
            }
            else if (_dropTarget != null ||  _dropRect.HasValue)
            {
                // A clone is pasted and then the original entry is removed from its list, so the
                // drop acts as a move.
                viewModel.PasteItem(_model.Model.Clone(), _dropTarget, _dropRect);
                _model.List.Items.Remove(_model);
            }
        }

        // Clears the drop preview for both the cancelled and the completed case.
        viewModel.View.PreviewDropRect = null;
        ClearValue(WillBeDeletedProperty);
        ClearValue(WillBeCancelledProperty);
    }

    /// <summary>
    /// DataContext is read again each time the thumb is reparented; this is the only place _model
    /// is set.
    /// </summary>
    protected override void OnVisualParentChanged(DependencyObject oldParent)
    {
        base.OnVisualParentChanged(oldParent);

        _model = DataContext as ResultViewEditorClipboardItemViewModel;
    }
}
