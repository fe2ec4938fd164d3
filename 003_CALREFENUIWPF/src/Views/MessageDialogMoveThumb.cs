/*
 * Lets the user drag a message dialog up and down inside its host view. On drag start it finds the
 * nearest MessageDialogHostView and MessageDialogView ancestors and records the mouse position
 * relative to the host, the dialog's margin and the vertical range that keeps the dialog inside
 * the host. Each drag delta then rebuilds the margin from those saved values. The delta handler
 * depends on the fields set at drag start, so DragStarted must fire first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using CALREFEN.UI.WPF.Extensions;

namespace CALREFEN.UI.WPF.Views
{
    using Math = System.Math;

    public class MessageDialogMoveThumb : Thumb
    {
        public MessageDialogMoveThumb()
        {
            DefaultStyleKey = typeof(MessageDialogMoveThumb);

            DragStarted += OnDragStarted;
            DragDelta += OnDragDelta;
        }

        private Point _dragStartPos;
        private Thickness _dragStartMargin;
        private double _minYDelta;
        private double _maxYDelta;

        private void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            var hostRoot = this.EnumerateAncestors().OfType<MessageDialogHostView>().FirstOrDefault();
            var dialogRoot = this.EnumerateAncestors().OfType<MessageDialogView>().FirstOrDefault();

            if (hostRoot != null && dialogRoot != null)
            {
                _dragStartPos = Mouse.GetPosition(hostRoot);
                _dragStartMargin = dialogRoot.Margin;
                var relativeDialogRootTopLeft = dialogRoot.TranslatePoint(new Point(), hostRoot);
                // Limits are offsets from the start position; for example, a 600-high host holding
                // a 200-high dialog whose top is at 100 gives a range of -100 to 300.
                _minYDelta = -relativeDialogRootTopLeft.Y;
                _maxYDelta = hostRoot.ActualHeight - dialogRoot.ActualHeight - relativeDialogRootTopLeft.Y;
            }
        }

        private void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            var hostRoot = this.EnumerateAncestors().OfType<MessageDialogHostView>().FirstOrDefault();
            var dialogRoot = this.EnumerateAncestors().OfType<MessageDialogView>().FirstOrDefault();

            if (hostRoot != null && dialogRoot != null)
            {
                var curMousePos = Mouse.GetPosition(hostRoot);
                // The offset is measured from the start point each time and not summed from
                // e.VerticalChange, so clamping cannot drift across many delta events.
                var deltaY = curMousePos.Y - _dragStartPos.Y;
                deltaY = Math.Max(_minYDelta, Math.Min(_maxYDelta, deltaY));

                var newMargin = _dragStartMargin;
                // Adding to Top and subtracting the same amount from Bottom moves the dialog
                // without changing the total vertical margin.
                newMargin.Top += deltaY;
                newMargin.Bottom -= deltaY;
                dialogRoot.Margin = newMargin;
            }
        }
    }
}
