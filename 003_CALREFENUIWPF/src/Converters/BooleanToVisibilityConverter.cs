/*
 * Turns a bool into a Visibility for WPF bindings: true gives TrueVisibility and false gives
 * FalseVisibility. Input that is not a bool, and every ConvertBack call, gives
 * DependencyProperty.UnsetValue. The four shared instances cover the usual pairings, so bindings
 * can reference them directly instead of building new converters.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CALREFEN.UI.WPF.Converters {
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityConverter : IValueConverter {
        public static readonly BooleanToVisibilityConverter TrueVisibleFalseCollapsed = new BooleanToVisibilityConverter {TrueVisibility = Visibility.Visible, FalseVisibility = Visibility.Collapsed};
        /// <summary>
        /// Hidden keeps the element's layout space while it is invisible, whereas Collapsed gives
        /// that space up.
        /// </summary>
        public static readonly BooleanToVisibilityConverter TrueVisibleFalseHidden = new BooleanToVisibilityConverter { TrueVisibility = Visibility.Visible, FalseVisibility = Visibility.Hidden };
        public static readonly BooleanToVisibilityConverter TrueCollapsedFalseVisible = new BooleanToVisibilityConverter { TrueVisibility = Visibility.Collapsed, FalseVisibility = Visibility.Visible };
        public static readonly BooleanToVisibilityConverter TrueHiddenFalseVisible = new BooleanToVisibilityConverter { TrueVisibility = Visibility.Hidden, FalseVisibility = Visibility.Visible };

        /// <summary>
        /// TrueVisibility stays at the enum default, Visible, so a plain instance maps true to
        /// Visible and false to Collapsed.
        /// </summary>
        public BooleanToVisibilityConverter() {
            FalseVisibility = Visibility.Collapsed;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is bool == false) { return DependencyProperty.UnsetValue; }
            return (bool)value ? TrueVisibility : FalseVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return DependencyProperty.UnsetValue;
        }

        public Visibility TrueVisibility { get; set; }
        public Visibility FalseVisibility { get; set; }
    }
}
