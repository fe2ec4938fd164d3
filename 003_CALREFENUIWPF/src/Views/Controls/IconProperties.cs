/*
 * Declares PrimaryBrush, an attached property any DependencyObject can carry. GetPrimaryBrush and
 * SetPrimaryBrush read and write it; an element with no value set reports red.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace CALREFEN.UI.WPF.Views.Controls
{
    public class IconProperties : DependencyObject
    {
        /// <summary>
        /// Plain PropertyMetadata has no inheritance flag, so a brush set on a parent does not flow
        /// down to its children.
        /// </summary>
        public static readonly DependencyProperty PrimaryBrushProperty = DependencyProperty.RegisterAttached(
            "PrimaryBrush", typeof(Brush), typeof(IconProperties), new PropertyMetadata(Brushes.Red));

        public static Brush GetPrimaryBrush(DependencyObject d)
        {
            return (Brush)d.GetValue(PrimaryBrushProperty);
        }

        public static void SetPrimaryBrush(DependencyObject d, Brush value)
        {
            d.SetValue(PrimaryBrushProperty, value);
        }
    }
}
