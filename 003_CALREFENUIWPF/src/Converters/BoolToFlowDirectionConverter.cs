/*
 * Maps a bool to a FlowDirection for WPF bindings, giving TrueDirection for true and the opposite
 * direction for false. ConvertBack tells whether a direction equals TrueDirection. The two shared
 * instances cover both choices of TrueDirection.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CALREFEN.UI.WPF.Converters {
    [ValueConversion(typeof(bool), typeof(FlowDirection))]
    public class BoolToFlowDirectionConverter : IValueConverter {
        public static readonly BoolToFlowDirectionConverter TrueLeftToRight = new BoolToFlowDirectionConverter { TrueDirection = FlowDirection.LeftToRight };
        public static readonly BoolToFlowDirectionConverter TrueRightToLeft = new BoolToFlowDirectionConverter { TrueDirection = FlowDirection.RightToLeft };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (!(value is bool)) { return null; }
            // Example: with TrueDirection set to RightToLeft, false gives LeftToRight; with
            // LeftToRight, false gives RightToLeft. Input that is not a bool gives null.
            return (bool)value ? TrueDirection : TrueDirection == FlowDirection.RightToLeft ? FlowDirection.LeftToRight : FlowDirection.RightToLeft;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if (!(value is FlowDirection)) { return null; }
            return (FlowDirection)value == TrueDirection;
        }

        public FlowDirection TrueDirection { get; set; }
    }
}
