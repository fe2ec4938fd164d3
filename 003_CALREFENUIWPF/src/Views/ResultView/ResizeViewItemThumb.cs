/*
 * Resizes the selected grid item by dragging a handle. At drag start, the handle's Grid row and
 * column (0–2) decide which edge of each axis stays anchored and whether that axis can change.
 * Each move turns the cursor into a cell rectangle running to the anchors. It then picks the
 * largest fully empty sub-rectangle that still spans them, counting the item's own cells as empty.
 * The selection is moved live and the grid redrawn. On completion, an UndoableResize is added to
 * the editor's UndoManager if the rectangle changed and is valid.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CALREFEN.Common.Extensions;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.ViewModels.ResultView;
using Point = System.Windows.Point;

namespace CALREFEN.UI.WPF.Views.ResultView;

using Math = System.Math;

public class ResizeViewItemThumb : ViewItemThumbBase
{
    /// <summary>
    /// The item's bounds at drag start; they are restored when no valid rectangle is found.
    /// </summary>
    private Int32Rect                 _startBounds;
    /// <summary>
    /// The rectangle most recently applied; it prevents repeated moves and redraws when nothing
    /// changed.
    /// </summary>
    private Int32Rect                 _lastRect;
    /// <summary>
    /// Whether each axis follows the pointer; row or column 1 leaves that axis fixed.
    /// </summary>
    private bool                      _resizeX;
    private bool                      _resizeY;
    /// <summary>
    /// The grid line that stays put on each axis, in cell units.
    /// </summary>
    private int                       _anchorX;
    private int                       _anchorY;

    public ResizeViewItemThumb()
    {
        DragStarted   += OnDragStarted;
        DragDelta     += OnDragDelta;
        DragCompleted += OnDragCompleted;
    }

    /// <summary>
    /// Grid row 0 anchors the bottom edge Y+Height, row 2 anchors the top edge Y, and row 1 keeps Y
    /// fixed. Columns map the same way. For Y=2 and Height=3, row 0 anchors 5 and row 2 anchors 2.
    /// </summary>
    private void OnDragStarted(object sender, DragStartedEventArgs e)
    {
        if (_selectedItemView == null)
            return;

        _startBounds = _lastRect = _selectedItem.GetIntBounds();

        switch ((int)GetValue(Grid.RowProperty))
        {
            case 0:
                _anchorY  = _startBounds.Y + _startBounds.Height;
                _resizeY  = true;
                break;
            case 1:
                _anchorY  = _startBounds.Y + _startBounds.Height;
                _resizeY  = false;
                break;
            case 2:
                _anchorY  = _startBounds.Y;
                _resizeY  = true;
                break;
        }

        switch ((int)GetValue(Grid.ColumnProperty))
        {
            case 0:
                _anchorX = _startBounds.X + _startBounds.Width;
                _resizeX = true;
                break;
            case 1:
                _anchorX = _startBounds.X + _startBounds.Width;
                _resizeX = false;
                break;
            case 2:
                _anchorX = _startBounds.X;
                _resizeX = true;
                break;
        }
    }

    private void OnDragDelta(object sender, DragDeltaEventArgs e)
    {
        if (_selectedItemView == null)
            return;

        // Calculate new bounds
        var mousePos = _resultViewView.GetModelPosAtMousePos();
        // Clamped to 0..Columns and 0..Rows so the rectangle never leaves the grid.
        var resizeMouseModelPos = new Point(
            Math.Max(0, Math.Min(_resultView.Columns, mousePos.X)),
            Math.Max(0, Math.Min(_resultView.Rows, mousePos.Y)));

        // Rounds to the nearest grid line, since edges lie between cells.
        var column = (int)Math.Round(resizeMouseModelPos.X);
        var row    = (int)Math.Round(resizeMouseModelPos.Y);

        // A fixed axis keeps its start edge. When the cursor rounds onto the anchor line, the size
        // would be zero, so the edge is pushed one cell toward the pointer's side. Example: anchor
        // 5 and cursor 4.8 round to 5, which becomes 4.
        if (!_resizeX)
            column = _startBounds.X;
        else if (_anchorX - column == 0)
            column = _anchorX > mousePos.X ? column - 1  /* resizing to left */ : column + 1;

        if (!_resizeY)
            row = _startBounds.Y;
        else if (_anchorY - row == 0)
            row = _anchorY > mousePos.Y ? row - 1  /* resizing to top */ : row + 1;

        // Spans from the new edge to the anchor in either order. Column 7 with anchor 4 gives X =
        // 4 and Width = 3.
        var resizeRect = new Int32Rect(Math.Min(column, _anchorX), Math.Min(row, _anchorY), Math.Abs(column - _anchorX), Math.Abs(row - _anchorY));
        var emptyCells = _resultView.GetEmptyCellsIn(resizeRect);
        var emptyRefArr = new bool[resizeRect.Width, resizeRect.Height];
        foreach (var cell in emptyCells)
            emptyRefArr[cell.Column - resizeRect.X, cell.Row - resizeRect.Y] = true;
        // Marks the item's own start cells as empty so it is not blocked by itself; cells outside
        // resizeRect are skipped.
        for (var x = 0; x < _startBounds.Width; x++)
        {
            for (var y = 0; y < _startBounds.Height; y++)
            {
                var refX = _startBounds.X + x - resizeRect.X;
                var refY = _startBounds.Y + y - resizeRect.Y;
                if (refX < 0 || refX >= resizeRect.Width || refY < 0 || refY >= resizeRect.Height)
                    continue;
                emptyRefArr[refX, refY] = true;
            }
        }

        // Search from max size down
        var largestSize     = 0;
        var optimalLargestRect = new Int32Rect();
        var smallestDist    = double.MaxValue;
        // Same largest-then-nearest search as for pasting. Here the anchor line must fall within
        // or on each candidate's span, instead of the cursor lying inside it.
        for (var width = resizeRect.Width; width >= 1; width--)
        {
            for (var height = resizeRect.Height; height >= 1; height--)
            {
                if (width * height < largestSize)  // Not possible anymore to find a larger rect
                    continue;
                for (var x = 0; x <= resizeRect.Width - width; x++)
                {
                    for (var y = 0; y <= resizeRect.Height - height; y++)
                    {
                        // Check that project X/Y anchors are in this rect
                        if (_resizeX && (_anchorX < resizeRect.X + x || _anchorX > resizeRect.X + x + width))
                            continue;
                        if (_resizeY && (_anchorY < resizeRect.Y + y || _anchorY > resizeRect.Y + y + height))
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
                        var myMousePos = new Point(resizeRect.X + x + width / 2d, resizeRect.Y + y + height / 2d);
                        // Measured from the unclamped pointer position, so ties favour the
                        // candidate nearest the actual cursor.
                        var myDist = (mousePos - myMousePos).Length;
                        if (width * height <= largestSize && !(myDist < smallestDist))  // Overlapping but not closest
                            continue;
                        smallestDist = myDist;
                        largestSize = width * height;
                        optimalLargestRect = new Int32Rect(resizeRect.X + x, resizeRect.Y + y, width, height);
                    }
                }
            }  
        }
        
        // Update displayed cells rect if changed
        if (!_lastRect.Equals(optimalLargestRect))
        {
            // When no rectangle qualifies, the start bounds are shown again. _lastRect is still
            // set to the empty rect, so completion adds no undo step. Move takes row, column,
            // height, width in that order.
            if (!optimalLargestRect.IsEmpty)
                _cellsSelectionItem.Move(optimalLargestRect.Y, optimalLargestRect.X, optimalLargestRect.Height, optimalLargestRect.Width);
            else  // Reset to what it was
                _cellsSelectionItem.Move(_startBounds.Y, _startBounds.X, _startBounds.Height, _startBounds.Width);
            // Redraws every ResultViewViewGrid under the view so the moved selection shows at
            // once.
            _resultViewView.EnumerateVisualDescendantsDepthFirst().OfType<ResultViewViewGrid>().ForEach(v => v.InvalidateVisual());
            
            _lastRect = optimalLargestRect;
        }
    }

    private void OnDragCompleted(object sender, DragCompletedEventArgs e)
    {
        if (_selectedItemView == null)
            return;

        // Clears the axis flags; the anchors are set again on the next drag start.
        _resizeX = _resizeY = false;

        // An empty rect means no valid resize was found, and equal bounds mean nothing changed;
        // neither adds an undo step.
        if (_lastRect.IsEmpty || _lastRect.Equals(_startBounds))  // Invalid or no change
            return;
        
        // Save undo step
        _resultViewEditor.UndoManager.Add(new UndoableResize(_resultViewEditor.UndoManager, _resultViewEditor.Model,
            _selectedItem.Model, _lastRect));
    }
}
