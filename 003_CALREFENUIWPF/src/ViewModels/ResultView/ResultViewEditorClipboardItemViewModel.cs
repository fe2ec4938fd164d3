/*
 * Stores one copied result view item for the editor clipboard: a clone of its layout settings, the
 * grid size of the view it came from, and a thumbnail. The thumbnail is rendered later on the app
 * thread from the item's visual; for a cut, the original item is removed from its view only after
 * that render. GetOptimalPasteSize rescales the stored spans to another grid.
 */
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Extensions;
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ResultViewEditorClipboardItemViewModel : ListItemViewModelBase<ResultViewEditorClipboardViewModel, ResultViewEditorClipboardItemViewModel>
    {
        private BitmapSource _smallView;
        private readonly int _viewColumns;
        private readonly int _viewRows;

        public ViewItemSetting Model { get; private set; }

        public BitmapSource SmallView
        {
            get => _smallView;
            set
            {
                if (value == _smallView) return;
                _smallView = value;
                OnPropertyChanged(nameof(SmallView));
            }
        }


        public RelayCommand RemoveCommand { get; private set; }

        private void Remove() => List.Items.Remove(this);

        /// <summary>
        /// Cell position and spans of the copied item in its source grid.
        /// </summary>
        public System.Windows.Int32Rect GetIntBounds() => new(Model.Column, Model.Row, Model.ColumnSpan, Model.RowSpan);

        /// <summary>
        /// Example: span 2 of 4 source columns pasted into a 6-column view gives round(6*2/4) = 3
        /// columns; rows scale the same way.
        /// </summary>
        public System.Drawing.Size GetOptimalPasteSize(int targetViewColumns, int targetViewRows) =>
            new((int)System.Math.Round((double)(targetViewColumns * Model.ColumnSpan) / _viewColumns), 
               (int)System.Math.Round((double)(targetViewRows * Model.RowSpan) / _viewRows));

        /// <summary>
        /// Finds the first visual whose DataContext is the item, then its first ContentPresenter
        /// and that presenter's first child. If any step finds nothing, there is no thumbnail and a
        /// cut removes nothing.
        /// </summary>
        public ResultViewEditorClipboardItemViewModel(ResultViewItemViewModel item, object view, bool cutAfterSnapshot)
        {
            Model = item.Model.Clone();
            _viewColumns = item.View.Columns;
            _viewRows = item.View.Rows;

            if (view is FrameworkElement element)
            {
                var control = element.EnumerateVisualDescendantsDepthFirst().OfType<FrameworkElement>().FirstOrDefault(x => x.DataContext == item);

                if (control != null)
                {
                    var presenter = control.EnumerateVisualDescendantsDepthFirst().OfType<ContentPresenter>().FirstOrDefault();

                    var viewToRender = presenter?.EnumerateVisualChildren().FirstOrDefault();

                    if (viewToRender != null)
                    {
                        // Deferred at Input priority. Rendering happens before the optional
                        // removal, so the visual still exists when it is drawn.
                        ThreadingOperations.BeginInvokeInAppThread(() =>
                        {
                            InitSmallView(item, viewToRender, cutAfterSnapshot);
                        }, DispatcherPriority.Input);
                    }
                }
            }

            RemoveCommand = new RelayCommand(Remove);
        }

        private void InitSmallView(ResultViewItemViewModel item, UIElement viewToRender, bool cutAfterSnapshot)
        {
            var bitmap = viewToRender.RenderToBitmap();
            // Freezing makes the bitmap read-only so it can be shared across threads.
            bitmap.Freeze();
            SmallView = bitmap;

            if (cutAfterSnapshot)
            {
                item.View.Model.ViewItemSettings.Remove(item.Model);
            }
        }
    }
}
