/*
 * Binding converter that maps a device availability state to a brush: blue for connected, khaki
 * for connected with errors, and grey otherwise.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using CALREFEN.Driver.Constants;

namespace Tool.TestCenter.View.Converters
{
    /// <inheritdoc />
    /// Converts DeviceStateToColorBrush Value to a color brush
    public class HwDeviceStateColorConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            //Preset any other color.
            SolidColorBrush retVal = new SolidColorBrush(Color.FromArgb(255, 112, 112, 112));
            // A value that is not a DeviceAvailableState, including null, is treated as
            // NotAvailable; an enum member without a case keeps the preset grey.
            switch (values is DeviceAvailableState availableState
                        ? availableState
                        : DeviceAvailableState.NotAvailable)
            {
                case DeviceAvailableState.Connected:
                {
                    retVal = new SolidColorBrush(Colors.CornflowerBlue);
                    break;
                }

                case DeviceAvailableState.ConnectedWithErrors:
                {
                    retVal = new SolidColorBrush(Colors.Khaki);
                    break;
                }

                // Same grey as the preset, so this case only makes the mapping explicit.
                case DeviceAvailableState.NotAvailable:
                {
                    retVal = new SolidColorBrush(Color.FromArgb(255, 112, 112, 112));
                    break;
                }
            }
            // A new brush is created on every call, so bindings never share an instance.
            return retVal;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new object();
        }
    }
}
