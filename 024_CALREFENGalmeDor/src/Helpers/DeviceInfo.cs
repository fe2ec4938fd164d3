using System;
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Toolkit;

namespace CALREFEN.GalmeDor.Helpers
{
    /// <summary>
    /// Stores various information about a device.
    /// </summary>
    public class DeviceInfo
    {
        private bool _isValid;
        private string _deviceCategory = string.Empty;
        private string _deviceType = string.Empty;
        private string _deviceDetail = string.Empty;
        private string _deviceDescription = string.Empty;
        private string _caption = string.Empty;

        #region [  PublicApiInfo  ]

        /// <summary>
        /// Creates a new instance of <see cref="DeviceInfo"/>.
        /// </summary>
        /// <param name="deviceDescription">The device description.</param>
        /// <param name="typeProvider">The type provider to get the driver types from.</param>
        public DeviceInfo(string deviceDescription, IComposableTypeProvider typeProvider)
        {
            // Parsing is delegated to a throwaway instance whose results are copied field by field
            // into this one.
            var parsed = new DeviceInfo(deviceDescription);
            // Takes the display name of the first type the provider returns for the description;
            // null when it returns none, which then parses as empty parts.
            var driverName = typeProvider.GetTypes(deviceDescription).Select(x => x.DisplayName).FirstOrDefault();
            var driverInfo = new DeviceInfo(driverName);

            // The driver name is parsed the same way, so its third part becomes the caption and
            // its second part the category.
            parsed.Caption = driverInfo.DeviceDetail;
            parsed.DisplayCategory = driverInfo.DeviceType;
            // Falls back to the raw driver name when the driver name has no third part.
            parsed.DisplayName = !string.IsNullOrEmpty(parsed.Caption) ? parsed.Caption : driverName;

            _deviceCategory = parsed._deviceCategory;
            _deviceType = parsed._deviceType;
            _deviceDetail = parsed._deviceDetail;
            _deviceDescription = parsed._deviceDescription;
            _isValid = parsed._isValid;
            _caption = parsed._caption;
            DisplayCategory = parsed.DisplayCategory;
            DisplayName = parsed.DisplayName;
        }

        #endregion

        #region [  PrivateApi  ]

        /// <summary>
        /// Only sets the description, which parses it through the property setter.
        /// </summary>
        private DeviceInfo(string deviceDescription)
        {
            DeviceDescription = deviceDescription;
        }

        #endregion

        #region [  OwnProperties  ]

        public string DisplayCategory { get; set; }
        public string DisplayName { get; set; }

        #endregion

        #region [  ParsedProperties  ]

        /// <summary>
        /// Gets the parsed device category.
        /// </summary>
        public string DeviceCategory => _deviceCategory;

        /// <summary>
        /// Gets the parsed device type.
        /// </summary>
        public string DeviceType => _deviceType;

        /// <summary>
        /// Gets the parsed device model.
        /// </summary>
        public string DeviceDetail => _deviceDetail;

        /// <summary>
        /// Gets the device description.
        /// </summary>
        public string DeviceDescription
        {
            get => _deviceDescription;
            set
            {
                _deviceDescription = value;
                // A null or empty value leaves the previously parsed parts and validity unchanged.
                if (!string.IsNullOrEmpty(_deviceDescription))
                {
                    // Splits on dots and drops empty pieces, so "a..b.c" yields three parts and
                    // counts as valid.
                    var parts = _deviceDescription.Split(new [] { "." }, StringSplitOptions.RemoveEmptyEntries);
                    
                    _deviceCategory = parts.Length > 0 ? parts[0] : string.Empty;
                    _deviceType = parts.Length > 1 ? parts[1] : string.Empty;
                    _deviceDetail = parts.Length > 2 ? parts[2] : string.Empty;

                    // Valid only with exactly three parts; "a.b.c.d" fills the first three fields
                    // but is invalid.
                    IsValid = parts.Length == 3;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the device description is valid.
        /// </summary>
        public bool IsValid
        {
            get => _isValid;
            set => _isValid = value;
        }

        /// <summary>
        /// Gets or sets the device caption to display.
        /// </summary>
        public string Caption
        {
            get => _caption;
            set => _caption = value;
        }

        #endregion
    }
}
