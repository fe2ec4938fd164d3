/*
 * Picks a popup animation from a bool for WPF bindings, returning TrueAnimation or FalseAnimation.
 * Input that is not a bool, and every ConvertBack call, yields DependencyProperty.UnsetValue, so
 * the binding falls back instead of taking a wrong value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace CALREFEN.UI.WPF.Converters {
    [ValueConversion(typeof(bool), typeof(PopupAnimation))]
    public class BooleanToPopupAnimationConverter : IValueConverter {
        public static readonly BooleanToPopupAnimationConverter Default = new BooleanToPopupAnimationConverter();
        /// <summary>
        /// Inverse swaps the defaults, so true gives no animation and false fades.
        /// </summary>
        public static readonly BooleanToPopupAnimationConverter Inverse = new BooleanToPopupAnimationConverter {TrueAnimation = PopupAnimation.None, FalseAnimation = PopupAnimation.Fade};

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is bool == false) { return DependencyProperty.UnsetValue; }
            return (bool)value ? TrueAnimation : FalseAnimation;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return DependencyProperty.UnsetValue;
        }

        public PopupAnimation TrueAnimation { get; set; } = PopupAnimation.Fade;
        /// <summary>
        /// When left unset this holds the enum default, None.
        /// </summary>
        public PopupAnimation FalseAnimation { get; set; }
    }
}
