/*
 * Routes left-button clicks, double-clicks and internal drag-and-drop inside a WPF visual tree to
 * the IInteractionItem objects found as DataContext of the elements under the pointer. A press
 * records the hit items, the chosen ILeftButtonInteractionItem and the position. A move past the
 * system drag distance asks that item to start a drag and then runs DoDragDrop. Drag-over events
 * forward the hit items and nearby items, sorted by distance, to OnDragMove. A 500 ms timer that
 * restarts on every new drag position either auto-scrolls a ScrollViewer near its top or bottom
 * edge or raises OnDragTimeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using CALREFEN.UI.WPF.Behaviors;
using CALREFEN.UI.WPF.Extensions;

namespace CALREFEN.UI.WPF.Base
{
  using Math = System.Math;

  public class InteractionManager : IInteractionManager, IDisposable
  {
    private readonly FrameworkElement _root;
    private readonly System.Windows.Threading.DispatcherTimer _timeoutTimer;
    /// <summary>
    /// _downPos, _downItem and _downHitItems are set together on a press and cleared together by
    /// ClearDownData; a null _downPos means no press is pending.
    /// </summary>
    private Point? _downPos;
    private ILeftButtonInteractionItem _downItem;
    private List<IInteractionItem> _downHitItems;
    private bool _dragging;
    private ScrollAnimator _scrollAnimator;
    /// <summary>
    /// Last position passed to OnDragMove; it is set to NaN to force the next drag-over to notify
    /// again, because NaN never compares equal.
    /// </summary>
    private Point? _lastDragPos;
    /// <summary>
    /// Result of the last OnDragMove, reapplied on drag-overs that repeat the same position.
    /// </summary>
    private bool _dragAccepted;
    private Point? _timeoutPos;
    /// <summary>
    /// Number of timer ticks since the pointer stopped at _timeoutPos, passed to OnDragTimeout as
    /// 1, 2, 3 and so on.
    /// </summary>
    private int _timeoutCount;
    private ILeftButtonInteractionItem _timeoutItem;
    private Rectangle _feedbackRect;

    public InteractionManager(FrameworkElement root)
    {
      this._root = root;
      // The timer ticks on the dispatcher of the constructing thread, so the manager must be built
      // on the UI thread.
      this._timeoutTimer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(500.0), System.Windows.Threading.DispatcherPriority.Input, OnTimeoutTimerTick, System.Windows.Threading.Dispatcher.CurrentDispatcher);
    }

    public void Dispose()
    {
      this._timeoutTimer.Tick -= OnTimeoutTimerTick;
      this._timeoutTimer.Stop();
    }

    public Rect GetBounds(IInteractionItem item)
    {
      // Breadth-first search returns the shallowest element bound to the item; Rect.Empty means no
      // element shows it.
      FrameworkElement frameworkElement = this._root.EnumerateVisualDescendantsBreadthFirst().OfType<FrameworkElement>().FirstOrDefault(x => x.DataContext == item);
      if (frameworkElement == null)
        return Rect.Empty;
      return frameworkElement.TransformToVisual(this._root).TransformBounds(new Rect(0.0, 0.0, frameworkElement.ActualWidth, frameworkElement.ActualHeight));
    }

    public void SetDragFeedback(Rect? rect)
    {
      // Lazily finds the first Rectangle flagged through the behavior's IsFeedbackRect attached
      // property; while none exists, the search repeats on every call.
      if (this._feedbackRect == null)
        this._feedbackRect = this._root.EnumerateDescendantsDepthFirst().OfType<Rectangle>().FirstOrDefault(new Func<Rectangle, bool>(InteractionManagerBehavior.GetIsFeedbackRect));
      if (this._feedbackRect == null)
        return;
      Rect valueOrDefault;
      if (rect.HasValue)
      {
        valueOrDefault = rect.GetValueOrDefault();
        if (!valueOrDefault.IsEmpty)
        {
          // The rectangle is positioned with Canvas attached properties, so the rect is converted
          // from root coordinates into its parent's coordinates.
          Rect bounds = this._root.TransformToVisual((Visual) this._feedbackRect.Parent).TransformBounds(rect.Value);
          Canvas.SetLeft(this._feedbackRect, bounds.X);
          Canvas.SetTop(this._feedbackRect, bounds.Y);
          this._feedbackRect.Width = bounds.Width;
          this._feedbackRect.Height = bounds.Height;
          this._feedbackRect.Visibility = Visibility.Visible;
          return;
        }
      }
      // A null or empty rect hides the feedback.
      this._feedbackRect.Visibility = Visibility.Collapsed;
    }

    public void ClearDragFeedback()
    {
      if (this._feedbackRect == null)
        return;
      this._feedbackRect.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// ScrollViewer.VerticalOffset cannot be animated directly, so this element animates a private
    /// proxy property and pushes each value into ScrollToVerticalOffset.
    /// </summary>
    public class ScrollAnimator : FrameworkElement
    {
      private static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof (double), typeof (ScrollAnimator), new PropertyMetadata(OnVerticalOffsetChanged));
      private readonly ScrollViewer _scrollViewer;

      public ScrollAnimator(ScrollViewer scrollViewer) => this._scrollViewer = scrollViewer;

      public void AnimateVerticalOffsetTo(double offset, double pixelPerSecond)
      {
        // Seeds the proxy with the current offset so the animation starts where the viewer is.
        this.VerticalOffset = this._scrollViewer.VerticalOffset;
        // Duration is distance divided by speed: scrolling from 500 to 0 at 250 px/s takes 2 s.
        DoubleAnimation animation = new DoubleAnimation()
        {
          To = new double?(offset),
          Duration = new Duration(TimeSpan.FromSeconds(Math.Abs(this.VerticalOffset - offset) / pixelPerSecond)),
          FillBehavior = FillBehavior.HoldEnd
        };
        // Completed is polled by OnPreviewDragOver to tell whether the scroll is still running.
        animation.Completed += (s, e) => this.Completed = true;
        this.BeginAnimation(ScrollAnimator.VerticalOffsetProperty, animation);
      }

      public void StopAnimation()
      {
        this.BeginAnimation(ScrollAnimator.VerticalOffsetProperty, (AnimationTimeline) null);
        this.VerticalOffset = this._scrollViewer.VerticalOffset;
      }

      public bool Completed { get; private set; }

      private double VerticalOffset
      {
        get => (double) this.GetValue(ScrollAnimator.VerticalOffsetProperty);
        set => this.SetValue(ScrollAnimator.VerticalOffsetProperty, value);
      }

      private static void OnVerticalOffsetChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
      {
        ((ScrollAnimator) d)._scrollViewer.ScrollToVerticalOffset((double) e.NewValue);
      }
    }

    /// <summary>
    /// A second click goes to the item from the first press, reusing its hit list and position, and
    /// then clears the press state.
    /// </summary>
    internal void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (e.ClickCount == 2 && this._downItem != null)
      {
        this._downItem.OnLeftButtonDoubleClick(this, this._downHitItems.ToArray(), this._downPos.Value);
        this.ClearDownData();
      }
      else if (!this.ComputeItemsHit(e.OriginalSource, false, out this._downHitItems))
      {
        this.ClearDownData();
      }
      else
      {
        // Hit items are innermost first, so the closest left-button item wins, with the root's
        // default item as the fallback.
        this._downItem = this._downHitItems.OfType<ILeftButtonInteractionItem>().FirstOrDefault() ?? InteractionManagerBehavior.GetDefaultInteractionItem(this._root) as ILeftButtonInteractionItem;
        if (this._downItem == null)
        {
          this.ClearDownData();
          return;
        }
        this._downPos = new Point?(e.GetPosition(this._root));
        this._downItem.OnLeftButtonDown(this, this._downHitItems.ToArray(), this._downPos.Value);
      }
    }

    internal void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // The press state is not cleared here, so a following press with ClickCount 2 still finds
      // it.
      if (!this._downPos.HasValue)
        return;
      this._downItem.OnLeftButtonUp(this, this._downHitItems.ToArray(), this._downPos.Value);
    }

    internal void OnPreviewMouseMove(object sender, MouseEventArgs e)
    {
      Point? downPos;
      int mayStartDrag;
      if (e.LeftButton == MouseButtonState.Pressed && InteractionManagerBehavior.GetIsInternalDragAndDropEnabled(this._root))
      {
        downPos = this._downPos;
        mayStartDrag = downPos.HasValue ? 1 : 0;
      }
      else
        mayStartDrag = 0;
      if (mayStartDrag == 0)
        return;
      Point position = e.GetPosition(this._root);
      downPos = this._downPos;
      Point valueOrDefault = downPos.GetValueOrDefault();
      // With minimums of 4, a move of (3, 2) stays a click; the drag starts only when either axis
      // reaches its minimum.
      if (Math.Abs(position.X - valueOrDefault.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(position.Y - valueOrDefault.Y) < SystemParameters.MinimumVerticalDragDistance)
        return;
      try
      {
        DragDropEffects allowedEffects;
        object data;
        // A refused drag still runs the finally block, which clears the press, so later moves do
        // not retry.
        if (this._downItem == null || !this._downItem.CanStartDrag(this, out allowedEffects, out data))
          return;
        this._lastDragPos = this._downPos;
        this._dragAccepted = false;
        this._dragging = true;
        // Captured so OnDrop reaches the item that started the drag even if the press fields
        // change during the drag.
        ILeftButtonInteractionItem dragItem = this._downItem;
        // DoDragDrop blocks until drop or cancel, and drag-over events and timer ticks run while
        // it waits.
        DragDropEffects effect = DragDrop.DoDragDrop(this._root, data, allowedEffects);
        dragItem.OnDrop(this, effect, data);
      }
      finally
      {
        this._dragging = false;
        this._lastDragPos = new Point?();
        this._timeoutTimer.Stop();
        this._timeoutPos = new Point?();
        this._timeoutItem = null;
        this.ClearDownData();
        this._scrollAnimator?.StopAnimation();
        this._scrollAnimator = null;
        this.ClearDragFeedback();
      }
    }

    internal void OnMouseLeave(object sender, MouseEventArgs e) => this.ClearDownData();

    internal void OnPreviewDragOver(object sender, DragEventArgs e)
    {
      List<IInteractionItem> hitItems;
      if (!this._dragging)
        return;
      Point pos = e.GetPosition(this._root);
      if (this._scrollAnimator != null)
      {
        // While an auto-scroll runs and the pointer stays put, item notifications are suppressed;
        // any movement or a finished scroll stops the animation.
        if (this._timeoutPos == pos && !this._scrollAnimator.Completed)
        {
          e.Effects = DragDropEffects.None;
          e.Handled = true;
          return;
        }
        this._scrollAnimator.StopAnimation();
        this._scrollAnimator = null;
        this._lastDragPos = new Point?(new Point(double.NaN, double.NaN));
        this._timeoutPos = new Point?();
      }
      // With dragging true, buttons and thumbs do not abort the hit test; if no item is hit, the
      // event is left unhandled.
      if (!this.ComputeItemsHit(this._root.InputHitTest(pos), true, out hitItems))
        return;
      List<DependencyObject> surroundingHits = new List<DependencyObject>();
      // Nearby items are searched in a 40 by 40 square centred on the pointer.
      Rect hitTestRect = new Rect(new Point(pos.X - 20.0, pos.Y - 20.0), new Point(pos.X + 20.0, pos.Y + 20.0));
      // Elements are collected in the filter callback, with hidden or non-hit-testable subtrees
      // skipped.
      VisualTreeHelper.HitTest(this._root, x =>
      {
        UIElement uiElement = x as UIElement;
        if (uiElement != null && (!uiElement.IsHitTestVisible || !uiElement.IsVisible))
          return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
        surroundingHits.Add(x);
        return HitTestFilterBehavior.Continue;
      }, x => HitTestResultBehavior.Continue, new GeometryHitTestParameters(new RectangleGeometry(hitTestRect)));
      HashSet<IInteractionItem> interactionItems = new HashSet<IInteractionItem>();
      // Adorners and scroll bar parts are excluded, and only the first element seen per item
      // counts, because HashSet.Add runs before the other checks. Items already hit are dropped,
      // as are elements whose bounds miss the square.
      List<FrameworkElement> candidates = surroundingHits.OfType<FrameworkElement>().Where(x => !(x is AdornerLayer) && !(x is Adorner) && !x.EnumerateAncestorsAndSelf().OfType<ScrollBar>().Any()).Where(x => x.DataContext is IInteractionItem).Where(x => interactionItems.Add((IInteractionItem) x.DataContext) && !hitItems.Contains((IInteractionItem) x.DataContext) && x.TransformToVisual(this._root).TransformBounds(new Rect(0.0, 0.0, x.ActualWidth, x.ActualHeight)).IntersectsWith(hitTestRect)).ToList();
      candidates.Reverse();
      List<IInteractionItem> list = candidates.Select(x =>
      {
        Rect bounds = x.TransformToVisual(this._root).TransformBounds(new Rect(0.0, 0.0, x.ActualWidth, x.ActualHeight));
        return new
        {
          X = x,
          Distance = bounds.Contains(pos) ? 0.0 : Math.Sqrt(Math.Pow(pos.X - Math.Max(Math.Min(pos.X, bounds.Right), bounds.X), 2.0) + Math.Pow(pos.Y - Math.Max(Math.Min(pos.Y, bounds.Bottom), bounds.Y), 2.0))
        };
      }).OrderBy(x => x.Distance).Select(x => (IInteractionItem) x.X.DataContext).ToList();
      // Only a new position calls OnDragMove and restarts the timer, so a tick fires after 500 ms
      // without movement.
      if (this._lastDragPos != pos)
      {
        ILeftButtonInteractionItem buttonInteractionItem = hitItems.OfType<ILeftButtonInteractionItem>().FirstOrDefault() ?? InteractionManagerBehavior.GetDefaultInteractionItem(this._root) as ILeftButtonInteractionItem;
        this._dragAccepted = buttonInteractionItem != null && buttonInteractionItem.OnDragMove(this, hitItems.ToArray(), list.ToArray(), pos, e.Data, e.Effects);
        this._timeoutTimer.Stop();
        this._timeoutTimer.Start();
        this._lastDragPos = new Point?(pos);
        // The tick count resets only when the pointer rests somewhere new.
        if (this._timeoutPos != pos)
        {
          this._timeoutCount = 0;
          this._timeoutPos = new Point?(pos);
          this._timeoutItem = buttonInteractionItem;
        }
      }
      if (!this._dragAccepted)
        e.Effects = DragDropEffects.None;
      e.Handled = true;
    }

    /// <summary>
    /// Walks from the root down to the hit element and returns false if the root is not an
    /// ancestor. ContentPresenters are skipped, and consecutive repeats of the same item collapse;
    /// the list is reversed to put the innermost item first.
    /// </summary>
    private bool ComputeItemsHit(
      object hit,
      bool dragging,
      out List<IInteractionItem> hitItems)
    {
      hitItems = new List<IInteractionItem>();
      if (!(hit is DependencyObject dependencyObject))
        return false;
      foreach (FrameworkElement frameworkElement in dependencyObject.EnumerateAncestorsAndSelf().OfType<FrameworkElement>().Reverse<FrameworkElement>().SkipWhile<FrameworkElement>(x => (object) x != this._root))
      {
        switch (frameworkElement)
        {
          case Thumb _:
          case ButtonBase _:
            if (!dragging)
              return false;
            break;
          case ContentPresenter _:
            continue;
        }
        if (frameworkElement.DataContext is IInteractionItem dataContext && hitItems.LastOrDefault<IInteractionItem>() != dataContext)
          hitItems.Add(dataContext);
      }
      hitItems.Reverse();
      return hitItems.Any<IInteractionItem>();
    }

    private void OnTimeoutTimerTick(object sender, EventArgs e)
    {
      if (!this._dragging || this._scrollAnimator != null || !this._timeoutPos.HasValue)
        return;
      // Picks the first ScrollViewer, depth-first, whose horizontal span contains the pointer.
      ScrollViewer source = this._root.EnumerateVisualDescendantsDepthFirst().OfType<ScrollViewer>().FirstOrDefault(x =>
      {
        Point point = this._root.TranslatePoint(this._timeoutPos.Value, x);
        return point.X >= 0.0 && point.X <= x.ActualWidth;
      });
      if (source != null && source.ComputedVerticalScrollBarVisibility == Visibility.Visible)
      {
        double pointerY = this._root.TranslatePoint(this._timeoutPos.Value, source).Y;
        double verticalOffset = source.VerticalOffset;
        // The edge band is a tenth of the root height, capped at 40: a root 300 high gives 30.
        double height = Math.Min(this._root.ActualHeight / 10.0, 40.0);
        // -1 means no scroll; otherwise the target is the top or the bottom of the scroll range.
        double targetOffset = verticalOffset > 0.0 && pointerY < height ? 0.0 : (verticalOffset < source.ScrollableHeight && pointerY > source.ActualHeight - height ? source.ScrollableHeight : -1.0);
        if (targetOffset != -1.0)
        {
          // The feedback is hidden while the content scrolls under it.
          this.ClearDragFeedback();
          this._scrollAnimator = new ScrollAnimator(source);
          this._scrollAnimator.AnimateVerticalOffsetTo(targetOffset, 250.0);
          return;
        }
      }
      ILeftButtonInteractionItem timeoutItem = this._timeoutItem;
      if (timeoutItem != null)
        timeoutItem.OnDragTimeout(this, ++this._timeoutCount);
      // Forces the next drag-over to call OnDragMove again after the timeout.
      this._lastDragPos = new Point?(new Point(double.NaN, double.NaN));
    }

    private void ClearDownData()
    {
      this._downPos = new Point?();
      this._downItem = null;
      this._downHitItems = null;
    }
  }
}
