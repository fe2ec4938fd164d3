/*
 * Drags a selected result-view item across the grid, previews where it will land, and on release
 * moves, swaps, deletes or cuts it. DragStarted records the model position under the mouse and
 * puts fresh translate transforms on the thumb and the selected item view. DragDelta adds up the
 * offset; once it reaches the system drag distance, it shows the cut and delete areas and tracks
 * the item under the mouse. Over empty space it also searches for the largest free rectangle near
 * the item's shifted bounds. DragCompleted removes the transforms and turns the last target or
 * rectangle into an undoable move or swap, a clear, a cut or a DropItem call, then resets the
 * preview state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CALREFEN.UI.WPF.ViewModels.ResultView;

namespace CALREFEN.UI.WPF.Views.ResultView
{
   using Math = System.Math;

   public class MoveViewItemThumb : ViewItemThumbBase
   {
      /// <summary>
      /// Set while dropping here would delete the item, and cleared when the drag ends.
      /// </summary>
      public static readonly DependencyProperty WillBeDeletedProperty =
        DependencyProperty.Register("WillBeDeleted", typeof(bool), typeof(MoveViewItemThumb), new PropertyMetadata(false));
      public bool WillBeDeleted { get { return (bool)GetValue(WillBeDeletedProperty); } set { SetValue(WillBeDeletedProperty, value); } }

      public static readonly DependencyProperty WillBeCutProperty =
        DependencyProperty.Register("WillBeCut", typeof(bool), typeof(MoveViewItemThumb), new PropertyMetadata(false));
      public bool WillBeCut { get { return (bool)GetValue(WillBeCutProperty); } set { SetValue(WillBeCutProperty, value); } }

      public MoveViewItemThumb()
      {
         DragStarted += OnDragStarted;
         DragDelta += OnDragDelta;
         DragCompleted += OnDragCompleted;
      }

      /// <summary>
      /// Model position under the mouse at drag start; later positions are compared with it to get
      /// whole-cell offsets.
      /// </summary>
      private Point _dragStartModelPos;
      /// <summary>
      /// Running sum of the drag deltas, in screen units, since DragStarted.
      /// </summary>
      private Vector _translation;
      private TranslateTransform _selectedItemTranslationTransform;
      private TranslateTransform _thumbTranslationTransform;
      /// <summary>
      /// The last drop target and rectangle are kept so that state changes happen only when either
      /// one changes.
      /// </summary>
      private ResultViewItemViewModel _dropTarget;
      private Int32Rect? _dropRect;

      private void OnDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
      {
         // Each handler ignores the drag when there is no selected item view.
         if (_selectedItemView == null)
         {
            return;
         }

         _dragStartModelPos = _resultViewView.GetModelPosAtMousePos();
         _translation = new Vector();

         // New transforms are created for every drag, and the thumb follows the pointer even
         // before the drag threshold is reached.
         RenderTransform = _thumbTranslationTransform = new TranslateTransform();
         _selectedItemView.RenderTransform = _selectedItemTranslationTransform = new TranslateTransform();
      }

      private void OnDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
      {
         if (_selectedItemView == null)
         {
            return;
         }

         _translation.X += e.HorizontalChange;
         _translation.Y += e.VerticalChange;
         // Movement of at least the system drag distance marks the drag as real.
         if (Math.Abs(_translation.X) >= SystemParameters.MinimumHorizontalDragDistance || Math.Abs(_translation.Y) >= SystemParameters.MinimumVerticalDragDistance)
         {
            // Once set, this stays set until DragCompleted clears it.
            IsActuallyDragging = _resultView.ShowCutAndDeleteDropAreas = true;
         }

         _thumbTranslationTransform.X = _translation.X;
         _thumbTranslationTransform.Y = _translation.Y;

         if (IsActuallyDragging)
         {
            // The selected item view moves only after the threshold is passed.
            _selectedItemTranslationTransform.X = _translation.X;
            _selectedItemTranslationTransform.Y = _translation.Y;

            ResultViewItemViewModel newDropTarget = _resultViewView.GetItemAtMousePos();

            Int32Rect? dropRect = null;
            Point currentModelPos = _resultViewView.GetModelPosAtMousePos();
            // A rectangle search runs only over no item or an empty item. Over a filled item, that
            // item is the target and dropRect stays null, which later records a swap.
            if (newDropTarget == null || newDropTarget.IsEmpty)
            {
               var suggestedDropRect = _selectedItem.GetIntBounds();
               // The offset is rounded to whole cells. For example, a start of (2.4,1.2) and a
               // current position of (4.1,1.6) give diffX = 2 and diffY = 0, so a 2x3 item at
               // (1,1) suggests (3,1,2,3).
               int diffX = (int)Math.Round(currentModelPos.X - _dragStartModelPos.X);
               int diffY = (int)Math.Round(currentModelPos.Y - _dragStartModelPos.Y);
               suggestedDropRect = new Int32Rect(suggestedDropRect.X + diffX, suggestedDropRect.Y + diffY, suggestedDropRect.Width, suggestedDropRect.Height);

               // Build heat map of all empty fields. In fact we only need layout info, but we use cell models for comfort
               List<ResultViewItemViewModel> emptyCells = _resultView.GetEmptyCellsIn(suggestedDropRect);
               // Indices are relative to the suggested rectangle's top-left corner, so each
               // returned cell must lie inside it.
               bool[,] emptyCellmap = new bool[suggestedDropRect.Width, suggestedDropRect.Height];
               foreach (var cell in emptyCells)
               {
                  emptyCellmap[cell.Column - suggestedDropRect.X, cell.Row - suggestedDropRect.Y] = true;
               }

               // Find rectangle most similar to original rectangle
               int bestRectSize = 0;
               Int32Rect bestRect = new Int32Rect();
               double bestDistanceToMousePos = double.MaxValue;
               // Tries every sub-rectangle of the suggested one, from full size downward. A
               // candidate must contain the mouse position and hold only empty cells.
               for (int width = suggestedDropRect.Width; width >= 1; --width)
               {
                  for (int height = suggestedDropRect.Height; height >= 1; --height)
                  {
                     // Areas smaller than the best found so far are skipped, so a smaller
                     // rectangle can never replace a larger one.
                     if (width * height < bestRectSize)
                     {
                        continue;
                     }

                     for (int column = 0; column <= suggestedDropRect.Width - width; ++column)
                     {
                        for (int row = 0; row <= suggestedDropRect.Height - height; ++row)
                        {
                           Rect rect = new Rect(suggestedDropRect.X + column, suggestedDropRect.Y + row, width, height);
                           // Rect.Contains also counts points on the edges.
                           if (!rect.Contains(currentModelPos))
                           {
                              continue;
                           }

                           // Let's find out if all cells in this rectangle are empty
                           bool isCandidate = true;
                           for (int i = 0; i < width; ++i)
                           {
                              for (int j = 0; j < height; ++j)
                              {
                                 if (!emptyCellmap[column + i, row + j])
                                 {
                                    isCandidate = false;
                                    // The break leaves only the inner loop, but isCandidate stays
                                    // false for the rest of the scan.
                                    break;
                                 }
                              }
                           }

                           // Sure. Candidates for biggest rectangle with most nearly the
                           // wanted position also need to be tested for distance to mouse.
                           if (isCandidate)
                           {
                              Point rectCenter = new Point(suggestedDropRect.X + column + width / 2.0, suggestedDropRect.Y + row + height / 2.0);
                              double distanceToMousePos = (currentModelPos - rectCenter).Length;
                              // This keeps the largest area and, among equal areas, the one whose
                              // centre is nearest the mouse. For example, if a 2x2 suggestion is
                              // entirely empty and holds the mouse, it wins with size 4.
                              if ((width * height > bestRectSize) || (distanceToMousePos < bestDistanceToMousePos))
                              {
                                 bestDistanceToMousePos = distanceToMousePos;
                                 bestRectSize = width * height;
                                 bestRect = new Int32Rect(suggestedDropRect.X + column, suggestedDropRect.Y + row, width, height);
                              }
                           }
                        }
                     }
                  }
               }

               // Size 0 means no fully empty rectangle around the mouse was found, so dropRect
               // stays null.
               if (bestRectSize > 0)
               {
                  dropRect = bestRect;
               }
            }

            // On a change, the previous target falls back to ValidTarget and the new one is marked
            // ActualTarget.
            if (newDropTarget != _dropTarget || dropRect != _dropRect)
            {
               if (_dropTarget != null)
               {
                  _dropTarget.DndState = ResultViewItemDndState.ValidTarget;
               }

               _dropTarget = newDropTarget;
               _dropRect = dropRect;

               if (_dropTarget != null)
               {
                  _dropTarget.DndState = ResultViewItemDndState.ActualTarget;
               }

               _resultViewEditor.View.PreviewDropRect = _dropRect;
            }

            // Delete and cut apply only with no target and no rectangle. At Y exactly equal to
            // Rows both flags are set, and DragCompleted deletes because it tests WillBeDeleted
            // first.
            WillBeDeleted = _resultView.WillDeleteOnDrop = (newDropTarget == null && dropRect == null && currentModelPos.Y <= _resultView.Rows);
            WillBeCut = _resultView.WillCutOnDrop = (newDropTarget == null && dropRect == null && currentModelPos.Y >= _resultView.Rows);
         }
      }

      private void OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
      {
         if (_selectedItemView == null)
         {
            return;
         }

         // Transforms are removed even when the press never became a real drag.
         RenderTransform = null;
         _thumbTranslationTransform = null;
         _selectedItemView.RenderTransform = null;
         _selectedItemTranslationTransform = null;

         // Below the drag threshold nothing else changes.
         if (IsActuallyDragging == false)
         {
            return;
         }

         ClearValue(IsActuallyDraggingProperty);

         _resultView.ShowCutAndDeleteDropAreas = false;

         if (WillBeDeleted || WillBeCut)
         {
            // The dragged item is selected before the editor's clear or cut command runs.
            _selectedItem.Select();

            if (WillBeDeleted)
            {
               _resultViewEditor.ClearCells();
            }
            else
            {
               _resultViewEditor.CutCells();
            }
         }
         else
         {
            // A rectangle that differs from the item's current bounds records a Move, and a target
            // with no rectangle records a Swap. Anything else, including a rectangle equal to the
            // current bounds, goes to DropItem.
            if (_dropRect != null && _dropRect != _selectedItem.GetIntBounds())
            {
               _resultViewEditor.UndoManager.Add(new UndoableMove(_resultViewEditor.UndoManager, _resultViewEditor.Model, _selectedItem.Model, null, _dropRect, "Move"));
            }
            else if (_dropTarget != null && _dropRect == null)
            {
               _resultViewEditor.UndoManager.Add(new UndoableMove(_resultViewEditor.UndoManager, _resultViewEditor.Model, _selectedItem.Model, _dropTarget.Model, null, "Swap"));
            }
            else
            {
               _resultViewEditor.DropItem(_selectedItem, _dropTarget, _dropRect);
            }
         }

         // The preview and drop flags are reset on every real drag, whichever action ran.
         _resultViewEditor.View.PreviewDropRect = null;
         ClearValue(WillBeDeletedProperty);
         ClearValue(WillBeCutProperty);
         _resultView.WillDeleteOnDrop = false;
         _resultView.WillCutOnDrop = false;
      }
   }
}
