/*
 * Maps whether a bound value is null to one of two configurable Visibility values. Convert reads
 * only these two properties, and going back never writes to the source.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CALREFEN.UI.WPF.Converters
{
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class NullToVisibilityConverter : IValueConverter
    {
        public NullToVisibilityConverter()
        {
            // NonNullVisibility is not set here and keeps the enum default, Visible, so a plain
            // instance shows non-null values and collapses null.
            NullVisibility = Visibility.Collapsed;
        }
        public Visibility NonNullVisibility { get; set; }

        public Visibility NullVisibility { get; set; }

        /// <summary>
        /// These four preset instances cover each visible/hidden/collapsed pairing, so XAML can
        /// reference them statically instead of declaring its own instance.
        /// </summary>
        public static readonly NullToVisibilityConverter NonNullVisibleNullCollapsed = new()
        {
            NonNullVisibility = Visibility.Visible,
            NullVisibility = Visibility.Collapsed,
        };

        public static readonly NullToVisibilityConverter NonNullVisibleNullHidden = new()
        {
            NonNullVisibility = Visibility.Visible,
            NullVisibility = Visibility.Hidden,
        };

        public static readonly NullToVisibilityConverter NonNullCollapsedNullVisible = new()
        {
            NonNullVisibility = Visibility.Collapsed,
            NullVisibility = Visibility.Visible,
        };

        public static readonly NullToVisibilityConverter NonNullHiddenNullVisible = new()
        {
            NonNullVisibility = Visibility.Hidden,
            NullVisibility = Visibility.Visible,
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null ? NonNullVisibility : NullVisibility;

        /// <summary>
        /// UnsetValue tells the binding that there is no value to write back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => DependencyProperty.UnsetValue;
    }
}
