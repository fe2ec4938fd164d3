/*
 * Adds a gradient stop where the user double-clicks. The click's horizontal position inside the
 * template's items presenter becomes an offset from 0 to 1, which is passed to AddNewAt.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;

namespace CALREFEN.UI.WPF.PropertyEditor.View
{
    using Math = System.Math;

    public partial class GradientStopListView : UserControl
    {
        public GradientStopListView()
        {
            InitializeComponent();
        }

        private void GradientsOnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var vm = DataContext as GradientStopListViewModel;

            if (vm == null || !(sender is Control control))
            {
                return;
            }

            // A missing or unmeasured presenter is skipped, since dividing by a zero width gives
            // no usable offset.
            if (!(control.Template.FindName("_itemsPresenter", control) is ItemsPresenter itemsPresenter)
                || itemsPresenter.ActualWidth == 0)
            {
                return;
            }

            var pos = e.GetPosition(itemsPresenter);
            // Example: x = 150 on a 300-wide presenter gives 0.5; positions outside the presenter
            // clamp to 0 or 1.
            var ofs = Math.Max(0.0, Math.Min(1.0, pos.X / itemsPresenter.ActualWidth));

            vm.AddNewAt(ofs);
        }
    }
}
