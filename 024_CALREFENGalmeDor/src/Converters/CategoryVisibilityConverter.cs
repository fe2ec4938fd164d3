using System;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using CALREFEN.Composables;

namespace CALREFEN.GalmeDor.Converters
{
    /// <summary>
    /// Defines a converter to define visibility presence depending on the device category.
    /// </summary>
    public class CategoryVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts a device category to a corresponding visibility state.
        /// </summary>
        /// <param name="value">The device category value.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter of converter.</param>
        /// <param name="culture">The culture info.</param>
        /// <returns>A corresponding visibility state.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var contentVisibility = Visibility.Visible;

            // Display some design content if the application is running in Expression
            // design mode
            object designMode =
                    DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject)).Metadata.DefaultValue;
            
            bool designModeBool;
            if ((designMode is bool) && (designModeBool = (bool)designMode))
            {
                return contentVisibility;
            }

            // Unlisted categories keep Visible; a value that is not a DeviceCategory throws an
            // InvalidCastException.
            switch ((DeviceCategory)value)
            {
                case DeviceCategory.CalibrationSource:
                    contentVisibility = Visibility.Collapsed;
                    break;
                case DeviceCategory.Device:
                    contentVisibility = Visibility.Visible;
                    break;
                case DeviceCategory.Modifier:
                    contentVisibility = Visibility.Collapsed;
                    break;
                case DeviceCategory.SpectrumObjectCreator:
                    contentVisibility = Visibility.Collapsed;
                    break;
            }

            return contentVisibility;
        }

        /// <summary>
        /// Method not implemented.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; returning null means nothing is written back.
            return null;
        }
    }
}
