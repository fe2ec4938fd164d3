using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using CALREFEN.Driver.Constants;

namespace CALREFEN.GalmeDor.Converters
{
    /// <summary>
    /// Defines a converter to define color of a device connection from its state.
    /// </summary>
    public class ConnectionStateColorConverter : IMultiValueConverter
    {
        #region [ IMultiValueConverter ]

        /// <summary>
        /// Converts connection state value to a color used for UI visualization of a connection state.
        /// </summary>
        /// <param name="values">The remote flag and the device availability state.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter of converter (not used).</param>
        /// <param name="culture">The culture info.</param>
        /// <returns>Returns color for specified connection state.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Grey is the fallback for any state other than Available, including missing or
            // wrongly typed values.
            var color = new SolidColorBrush(Color.FromArgb(255, 112, 112, 112));

            // Both bindings are type-checked so an unset binding value gives "not remote" and the
            // default availability state instead of throwing.
            var isRemote = values[0] is bool && (bool)values[0];
            var deviceAvailableState = (values[1] is DeviceAvailableState) ? (DeviceAvailableState)values[1] : default(DeviceAvailableState);
            
            // Both branches currently choose the same colors, so the remote flag does not change
            // the result.
            if (isRemote)
            {
                switch (deviceAvailableState)
                {
                    case DeviceAvailableState.Available:
                        // A new brush is created on each call; nothing is shared or frozen between
                        // bindings.
                        color = new SolidColorBrush(Color.FromArgb(255, 44, 87, 155));
                        break;
                    case DeviceAvailableState.NotAvailable:
                        color = new SolidColorBrush(Color.FromArgb(255, 112, 112, 112));
                        break;
                }
            }
            else
            {
                switch (deviceAvailableState)
                {
                    case DeviceAvailableState.Available:
                        color = new SolidColorBrush(Color.FromArgb(255, 44, 87, 155));
                        break;
                    case DeviceAvailableState.NotAvailable:
                        color = new SolidColorBrush(Color.FromArgb(255, 112, 112, 112));
                        break;
                }
            }
            return color;
        }

        /// <summary>
        /// Method not implemented.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; an empty array pushes nothing back to the sources.
            return new object[0];
        }

        #endregion
    }
}
