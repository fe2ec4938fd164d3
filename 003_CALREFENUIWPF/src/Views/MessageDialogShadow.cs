/*
 * Draws a drop shadow around a message dialog using four stretched edge images, which are sized
 * and pushed outward by a scale taken from the theme. The constructor adds the images in the fixed
 * order left, right, top, bottom. The scale callback and OnVisualParentChanged both read Children
 * by those indices, so the order must not change. Under a MessageDialogView, the pair of edges
 * that matches its orientation is collapsed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.Theming;

namespace CALREFEN.UI.WPF.Views
{
    public class MessageDialogShadow : Grid
    {
        /// <summary>
        /// Defaults to 1.0, and every change is passed to OnShadowScaleChanged to resize the
        /// images.
        /// </summary>
        public static readonly DependencyProperty ShadowScaleProperty =
            DependencyProperty.Register("ShadowScale", typeof(double), typeof(MessageDialogShadow),
                new PropertyMetadata(1.0, OnShadowScaleChanged));

        private static void OnShadowScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var shadow = (MessageDialogShadow)d;
            // Indices 0 to 3 are left, right, top, bottom, matching the order the constructor adds
            // them.
            var leftShadow = (Image)shadow.Children[0];
            var rightShadow = (Image)shadow.Children[1];
            var topShadow = (Image)shadow.Children[2];
            var bottomShadow = (Image)shadow.Children[3];

            var scale = (double)e.NewValue;

            SetDimensions(scale, leftShadow, rightShadow, topShadow, bottomShadow);
        }

        /// <summary>
        /// Each edge's thickness is its base pixel size times the scale, and it is translated
        /// outward by the same amount so it sits just outside the grid; at scale 2 the left image
        /// is 68 wide and shifted -68.
        /// </summary>
        private static void SetDimensions(double scale, Image leftShadow, Image rightShadow, Image topShadow, Image bottomShadow)
        {
            leftShadow.Width = (34 * scale);
            leftShadow.RenderTransform = new TranslateTransform(-34 * scale, 0);

            rightShadow.Width = (36 * scale);
            rightShadow.RenderTransform = new TranslateTransform(36 * scale, 0);

            topShadow.Height = (33 * scale);
            topShadow.RenderTransform = new TranslateTransform(0, -33 * scale);

            bottomShadow.Height = (37 * scale);
            bottomShadow.RenderTransform = new TranslateTransform(0, 37 * scale);
        }

        public double ShadowScale
        {
            get => (double)GetValue(ShadowScaleProperty);
            set => SetValue(ShadowScaleProperty, value);
        }

        /// <summary>
        /// Alignment pins each image to its edge before translation, Fill stretches it along that
        /// edge, and hit testing is off so clicks reach the dialog. The current scale is applied
        /// before the theme binding is set, and later scale values arrive through the change
        /// callback.
        /// </summary>
        public MessageDialogShadow()
        {
            var leftShadow = new Image()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Source = new BitmapImage(new Uri("pack://application:,,,/CALREFEN.UI.WPF;component/Resources/ThemeEditorShadowLeft.png")),
                Stretch = Stretch.Fill,
                IsHitTestVisible = false
            };

            var rightShadow = new Image()
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Source = new BitmapImage(new Uri("pack://application:,,,/CALREFEN.UI.WPF;component/Resources/ThemeEditorShadowRight.png")),
                Stretch = Stretch.Fill,
                IsHitTestVisible = false
            };

            var topShadow = new Image()
            {
                VerticalAlignment = VerticalAlignment.Top,
                Source = new BitmapImage(new Uri("pack://application:,,,/CALREFEN.UI.WPF;component/Resources/ThemeEditorShadowTop.png")),
                Stretch = Stretch.Fill,
                IsHitTestVisible = false
            };

            var bottomShadow = new Image()
            {
                VerticalAlignment = VerticalAlignment.Bottom,
                Source = new BitmapImage(new Uri("pack://application:,,,/CALREFEN.UI.WPF;component/Resources/ThemeEditorShadowBottom.png")),
                Stretch = Stretch.Fill,
                IsHitTestVisible = false
            };

            // set up starting position (take binding scale into account)
            SetDimensions(ShadowScale, leftShadow, rightShadow, topShadow, bottomShadow);

            // add to the shadow grid
            Children.Add(leftShadow);
            Children.Add(rightShadow);
            Children.Add(topShadow);
            Children.Add(bottomShadow);

            // bind the final setting
            this.SetBinding(ShadowScaleProperty, new ThemeLookupExtension("MessageDialogShadowScale"));
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            // Runs again whenever the shadow is reparented; with no MessageDialogView ancestor,
            // nothing changes.
            base.OnVisualParentChanged(oldParent);

            // Set display elements depending on the orientation of the parent
            var root = this.EnumerateAncestors().OfType<MessageDialogView>().FirstOrDefault();

            if (root != null)
            {
                // Horizontal collapses the left and right images (children 0 and 1); Vertical
                // collapses the top and bottom ones.
                switch (root.Orientation)
                {
                    case Orientation.Horizontal:
                        Children[0].Visibility = Visibility.Collapsed;
                        Children[1].Visibility = Visibility.Collapsed;
                        break;
                    case Orientation.Vertical:
                        Children[2].Visibility = Visibility.Collapsed;
                        Children[3].Visibility = Visibility.Collapsed;
                        break;
                }
            }
        }
    }
}
