/*
 * Attached properties that let a ScrollViewer's horizontal and vertical offsets be set, and read
 * back, through bindings, plus a switch that stops nested ScrollViewers from taking the mouse
 * wheel. The first offset change waits for the viewer to load, finds the template's scroll bar and
 * stores it in a private attached property. From then on, each scroll bar move writes its value
 * back into the offset property. DisableInnerScrollViewers hooks PreviewMouseWheel on the
 * ScrollViewers under an element and re-raises each wheel turn on the viewer's parent instead.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq;
using CALREFEN.UI.WPF.Extensions;

namespace CALREFEN.UI.WPF.Behaviors
{
    public class ScrollViewerUtilities
    {

        #region HorizontalOffset
        /// <summary>
        /// NaN is the default and means no offset is requested. The callback then skips scrolling,
        /// but it still runs its one-time scroll bar setup.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
              DependencyProperty.RegisterAttached(
                "HorizontalOffset",
                typeof(double),
                typeof(ScrollViewerUtilities),
                new FrameworkPropertyMetadata(
                    double.NaN,
                    OnHorizontalOffsetChanged));

        public static double GetHorizontalOffset(ScrollViewer d)
        {
            return (double)d.GetValue(HorizontalOffsetProperty);
        }

        public static void SetHorizontalOffset(ScrollViewer d, double value)
        {
            d.SetValue(HorizontalOffsetProperty, value);
        }
        #endregion

        #region HorizontalScrollBar
        /// <summary>
        /// Holds the template's horizontal ScrollBar once found. A null value is what tells
        /// OnHorizontalOffsetChanged that setup has not run yet for this viewer.
        /// </summary>
        private static readonly DependencyProperty HorizontalScrollBarProperty =
              DependencyProperty.RegisterAttached(
                "HorizontalScrollBar",
                typeof(ScrollBar),
                typeof(ScrollViewerUtilities));


        private static void OnHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)d;
            if (scrollViewer.GetValue(HorizontalScrollBarProperty) == null)
            {
                // Workaround for a bug:
                // ScrollViewer.ScrollToHorizontalOffset does not work before the ScrollViewer is loaded.
                // Wait with initialization until it is loaded.
                if (scrollViewer.IsLoaded)
                    OnScrollViewerLoaded_HorizontalOffset(scrollViewer, System.EventArgs.Empty);
                else
                    scrollViewer.Loaded += OnScrollViewerLoaded_HorizontalOffset;
            }

            // Scrolls at once so an already loaded viewer moves now. Before load, the Loaded
            // handler repeats the scroll with the latest value.
            double newValue = (double)e.NewValue;
            if (!double.IsNaN(newValue))
            {
                scrollViewer.ScrollToHorizontalOffset(newValue);
            }
        }

        /// <summary>
        /// Unhooks itself and applies the offset that was pending before load. It then wires the
        /// scroll bar so user scrolling flows back into the attached property.
        /// </summary>
        private static void OnScrollViewerLoaded_HorizontalOffset(object sender, System.EventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;
            scrollViewer.Loaded -= OnScrollViewerLoaded_HorizontalOffset;

            double offset = GetHorizontalOffset(scrollViewer);
            if (!double.IsNaN(offset))
            {
                scrollViewer.ScrollToHorizontalOffset(offset);
            }

            // The template must contain a ScrollBar named PART_HorizontalScrollBar, because the
            // subscription below relies on it being found.
            ScrollBar scrollBar = (ScrollBar)scrollViewer.Template.FindName("PART_HorizontalScrollBar", scrollViewer);
            scrollViewer.SetValue(HorizontalScrollBarProperty, scrollBar);
            scrollBar.ValueChanged += OnScrollBarValueChanged_HorizontalOffset;
        }

        /// <summary>
        /// Dragging the bar to 120 sets HorizontalOffset to 120. Its callback then scrolls to where
        /// the viewer already is, and a two-way binding on the property sees the new value.
        /// </summary>
        private static void OnScrollBarValueChanged_HorizontalOffset(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ScrollBar scrollBar = (ScrollBar)sender;
            // The handler is static and shared by all viewers, so it finds its viewer through
            // FirstAncestor instead of a stored reference.
            ScrollViewer scrollViewer = scrollBar.FirstAncestor<ScrollViewer>();
            SetHorizontalOffset(scrollViewer, scrollBar.Value);
        }
        #endregion

        #region VerticalOffset
        public static readonly DependencyProperty VerticalOffsetProperty =
              DependencyProperty.RegisterAttached(
                "VerticalOffset",
                typeof(double),
                typeof(ScrollViewerUtilities),
                new FrameworkPropertyMetadata(
                    double.NaN,
                    OnVerticalOffsetChanged));

        public static double GetVerticalOffset(ScrollViewer d)
        {
            return (double)d.GetValue(VerticalOffsetProperty);
        }

        public static void SetVerticalOffset(ScrollViewer d, double value)
        {
            d.SetValue(VerticalOffsetProperty, value);
        }
        #endregion

        #region VerticalScrollBar
        private static readonly DependencyProperty VerticalScrollBarProperty =
              DependencyProperty.RegisterAttached(
                "VerticalScrollBar",
                typeof(ScrollBar),
                typeof(ScrollViewerUtilities));


        private static void OnVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)d;
            if (scrollViewer.GetValue(VerticalScrollBarProperty) == null)
            {
                // Workaround for a bug:
                // ScrollViewer.ScrollToVerticalOffset does not work before the ScrollViewer is loaded.
                // Wait with initialization until it is loaded.
                if (scrollViewer.IsLoaded)
                    OnScrollViewerLoaded_VerticalOffset(scrollViewer, System.EventArgs.Empty);
                else
                    scrollViewer.Loaded += OnScrollViewerLoaded_VerticalOffset;
            }

            double newValue = (double)e.NewValue;
            if (!double.IsNaN(newValue))
            {
                scrollViewer.ScrollToVerticalOffset(newValue);
            }
        }

        private static void OnScrollViewerLoaded_VerticalOffset(object sender, System.EventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;
            scrollViewer.Loaded -= OnScrollViewerLoaded_VerticalOffset;

            double offset = GetVerticalOffset(scrollViewer);
            if (!double.IsNaN(offset))
            {
                scrollViewer.ScrollToVerticalOffset(offset);
            }

            // Same requirement as the horizontal case, for a ScrollBar named
            // PART_VerticalScrollBar.
            ScrollBar scrollBar = (ScrollBar)scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer);
            scrollViewer.SetValue(VerticalScrollBarProperty, scrollBar);
            scrollBar.ValueChanged += OnScrollBarValueChanged_VerticalOffset;
        }

        private static void OnScrollBarValueChanged_VerticalOffset(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ScrollBar scrollBar = (ScrollBar)sender;
            ScrollViewer scrollViewer = scrollBar.FirstAncestor<ScrollViewer>();
            SetVerticalOffset(scrollViewer, scrollBar.Value);
        }
        #endregion

        #region DisableInnerScrollViewers
        /// <summary>
        /// Set true on a container so the ScrollViewers inside it pass wheel input upward instead
        /// of scrolling. Setting false removes the handlers.
        /// </summary>
        public static readonly DependencyProperty DisableInnerScrollViewersProperty =
              DependencyProperty.RegisterAttached("DisableInnerScrollViewers", typeof(bool), typeof(ScrollViewerUtilities),
                new FrameworkPropertyMetadata(
                    false,
                    DisableInnerScrollViewersChanged));

        public static bool GetDisableInnerScrollViewers(DependencyObject obj)
        {
            return (bool)obj.GetValue(DisableInnerScrollViewersProperty);
        }

        public static void SetDisableInnerScrollViewers(DependencyObject obj, bool value)
        {
            obj.SetValue(DisableInnerScrollViewersProperty, value);
        }

        private static void DisableInnerScrollViewersChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is not FrameworkElement fwe) return;

            // A loaded element already has its visual tree, so handlers change at once. Otherwise
            // the work waits for Loaded, and switching back to false before load just drops the
            // pending Loaded handler.
            if (fwe.IsLoaded)
            {
                ApplyDisableInnerScrollViewers(fwe, (bool)e.NewValue);
            }
            else
            {
                if ((bool)e.NewValue)
                    fwe.Loaded += DisableInnerScrollViewersOnLoaded;
                else
                    fwe.Loaded -= DisableInnerScrollViewersOnLoaded;
            }
        }

        private static void ApplyDisableInnerScrollViewers(FrameworkElement fwe, bool enabled)
        {
            if (enabled)
            {
                // Only ScrollViewers in the visual tree at this moment get the handler.
                foreach (var scroll in fwe.EnumerateVisualDescendantsDepthFirst().OfType<ScrollViewer>())
                {
                    scroll.PreviewMouseWheel += DisableInnerScrollViewersPreviewMouseWheel;
                }
            }
            else
            {
                foreach (var scroll in fwe.EnumerateVisualDescendantsDepthFirst().OfType<ScrollViewer>())
                {
                    scroll.PreviewMouseWheel -= DisableInnerScrollViewersPreviewMouseWheel;
                }
            }
        }

        private static void DisableInnerScrollViewersOnLoaded(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).Loaded -= DisableInnerScrollViewersOnLoaded;
            ApplyDisableInnerScrollViewers((FrameworkElement)sender, true);
        }

        private static void DisableInnerScrollViewersPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Tunneling reaches the outermost hooked ScrollViewer first, and it marks the event
            // handled. Hooked viewers nested below it therefore do nothing, so each wheel turn is
            // forwarded once.
            if (sender is not ScrollViewer scroll || e.Handled) return;

            e.Handled = true;

            // Handling the preview stops the viewer's own scrolling. A fresh MouseWheel event
            // carrying the same device, timestamp and delta (for example 120 for one notch) is
            // raised instead.
            var wheelEvent = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = UIElement.MouseWheelEvent, Source = sender };

            // The event is raised on the logical Parent so it bubbles from there to an outer
            // ScrollViewer. With a null Parent, nothing is raised and the wheel turn is dropped.
            if (((Control)sender).Parent is UIElement parent)
            {
                parent.RaiseEvent(wheelEvent);
            }
        }
        #endregion

    }
}
