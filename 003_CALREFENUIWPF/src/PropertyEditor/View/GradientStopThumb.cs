/*
 * A draggable handle for one gradient stop. Starting a drag selects its stop view model. Each drag
 * delta shifts the stop's offset by the horizontal movement as a fraction of the nearest ancestor
 * items presenter's width, clamped to 0–1. Each handler marks the event handled only once it has
 * acted.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;

namespace CALREFEN.UI.WPF.PropertyEditor.View
{
    using Math = System.Math;

    public class GradientStopThumb : Thumb
    {
        public GradientStopThumb()
        {
            DragStarted += OnDragStarted;
            DragDelta += OnDragDelta;
        }

        private void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            var vm = DataContext as GradientStopListItemViewModel;

            if (vm == null)
            {
                return;
            }

            vm.IsSelected = true;
            e.Handled = true;
        }

        private void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            var vm = DataContext as GradientStopListItemViewModel;

            if (vm == null)
            {
                return;
            }

            var presenter = this
                .EnumerateAncestors()
                .OfType<ItemsPresenter>()
                .FirstOrDefault();

            if (presenter == null || presenter.ActualWidth == 0)
            {
                return;
            }

            Console.WriteLine(e.HorizontalChange);

            // Example: a 30-pixel drag on a 300-wide presenter moves offset 0.4 to 0.5; dragging
            // past either end holds it at 0 or 1.
            vm.Offset = Math.Max(0.0, Math.Min(1.0, vm.Offset +
                                                    e.HorizontalChange / presenter.ActualWidth));
            e.Handled = true;
        }
    }
}
