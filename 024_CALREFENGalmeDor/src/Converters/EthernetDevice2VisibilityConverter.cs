using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CALREFEN.GalmeDor.Base;
using CALREFEN.Driver;

namespace CALREFEN.GalmeDor.Converters
{
    /// <summary>
    /// Converter for display Ethernet2 device visibility
    /// </summary>
    public class EthernetDevice2VisibilityConverter : IValueConverter
    {
        /// <summary>
        /// This converter will be used in xaml file, and respectively when devices are presented in GUI the visibility will be set
        /// </summary>
        /// <param name="value">The device whose visibility needs to be specified</param>
        /// <param name="targetType">The target visibility type</param>
        /// <param name="parameter">The parameter of converter.</param>
        /// <param name="culture">The culture info.</param>
        /// <returns>Returns the visibility for the specified device</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden by default, so anything other than a wrapped IDevice is collapsed.
            var contentVisibility = Visibility.Collapsed;

            // Display some design content if the application is running in Expression
            // design mode
            object designMode =
                DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject)).Metadata
                    .DefaultValue;

            bool designModeBool;
            // In a designer the result is Collapsed, unlike the category converter which shows
            // content.
            if ((designMode is bool) && (designModeBool = (bool) designMode))
            {
                return contentVisibility;
            }

            var device = value as ObservableComposable;
            if (device != null)
            {
                // Visible only when the wrapped composable implements IDevice; a null wrapper or
                // composable stays collapsed.
                IDevice deviceInstance = device.Composable as IDevice;
                if (deviceInstance != null)
                {
                    contentVisibility = Visibility.Visible;
                }
            }

            return contentVisibility;
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; nothing is written back.
            return null;
        }
    }
}
