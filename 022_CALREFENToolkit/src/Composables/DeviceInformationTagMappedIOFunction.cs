using CALREFEN.Composables;
using System.Collections.Generic;

namespace CALREFEN.Toolkit.Composables
{
    /// <summary>
    /// Implements a TagMappedIOFunction that provides ProcessController Device status information.
    /// </summary>
    [ComposableType(ComposableKind.TagMappedIOFunction, "DeviceInformationTagMappedIOFunction", "DeviceInformationTagMappedIOFunction")]
    public class DeviceInformationTagMappedIOFunction : TagMappedIOFunctionBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the user is allowed to switch the output on or off.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user is allowed to switch the output on or off; otherwise, <c>false</c>.
        /// </value>
        [PropertyAttribute(
            "NameEnabled",
            "DeviceInformationIO_NameEnabled_Name",
            "Output",
            "DeviceInformationIO_NameEnabled_Description",
            true,
            SortOrder = 10)]
        public bool NameEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is allowed to switch the output on or
        /// off.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user is allowed to switch the output on or off; otherwise, <c>false</c>.
        /// </value>
        [PropertyAttribute(
            "ProfileNameEnabled",
            "DeviceInformationIO_ProfileNameEnabled_Name",
            "Output",
            "DeviceInformationIO_ProfileNameEnabled_Description",
            true,
            SortOrder = 11)]
        public bool ProfileNameEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is allowed to switch the output on or
        /// off.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user is allowed to switch the output on or off; otherwise, <c>false</c>.
        /// </value>
        [PropertyAttribute(
            "DeviceSerialEnabled",
            "DeviceInformationIO_DeviceSerialEnabled_Name",
            "Output",
            "DeviceInformationIO_DeviceSerialEnabled_Description",
            true,
            SortOrder = 12)]
        public bool DeviceSerialEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is allowed to switch the output on or
        /// off.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user is allowed to switch the output on or off; otherwise, <c>false</c>.
        /// </value>
        [PropertyAttribute(
            "InitializedEnabled",
            "DeviceInformationIO_InitializedEnabled_Name",
            "Output",
            "DeviceInformationIO_InitializedEnabled_Description",
            true,
            SortOrder = 13)]
        public bool InitializedEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is allowed to switch the output on or
        /// off.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user is allowed to switch the output on or off; otherwise, <c>false</c>.
        /// </value>
        [PropertyAttribute(
            "ModuleTypeEnabled",
            "DeviceInformationIO_ModuleTypeEnabled_Name",
            "Output",
            "DeviceInformationIO_ModuleTypeEnabled_Description",
            true,
            SortOrder = 15)]
        public bool ModuleTypeEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is allowed to switch the output on or
        /// off.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user is allowed to switch the output on or off; otherwise, <c>false</c>.
        /// </value>
        [PropertyAttribute(
            "ModuleSerialEnabled",
            "DeviceInformationIO_ModuleSerialEnabled_Name",
            "Output",
            "DeviceInformationIO_ModuleSerialEnabled_Description",
            true,
            SortOrder = 16)]
        public bool ModuleSerialEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is allowed to switch the output on or
        /// off.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user is allowed to switch the output on or off; otherwise, <c>false</c>.
        /// </value>
        [PropertyAttribute(
            "ModuleTemperatureEnabled",
            "DeviceInformationIO_ModuleTemperatureEnabled_Name",
            "Output",
            "DeviceInformationIO_ModuleTemperatureEnabled_Description",
            true,
            SortOrder = 17)]
        public bool ModuleTemperatureEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is allowed to switch the output on or
        /// off.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user is allowed to switch the output on or off; otherwise, <c>false</c>.
        /// </value>
        [PropertyAttribute(
            "SpectrometerInterfaceTemperatureEnabled",
            "DeviceInformationIO_SpectrometerInterfaceTemperatureEnabled_Name",
            "Output",
            "DeviceInformationIO_SpectrometerInterfaceTemperatureEnabled_Description",
            true,
            SortOrder = 18)]
        public bool SpectrometerInterfaceTemperatureEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is allowed to switch the output on or
        /// off.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user is allowed to switch the output on or off; otherwise, <c>false</c>.
        /// </value>
        [PropertyAttribute(
            "LampTemperatureEnabled",
            "DeviceInformationIO_LampTemperatureEnabled_Name",
            "Output",
            "DeviceInformationIO_LampTemperatureEnabled_Description",
            true,
            SortOrder = 19)]
        public bool LampTemperatureEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is allowed to switch the output on or
        /// off.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user is allowed to switch the output on or off; otherwise, <c>false</c>.
        /// </value>
        [PropertyAttribute(
            "LampVoltageEnabled",
            "DeviceInformationIO_LampVoltageEnabled_Name",
            "Output",
            "DeviceInformationIO_LampVoltageEnabled_Description",
            true,
            SortOrder = 20)]
        public bool LampVoltageEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is allowed to switch the output on or
        /// off.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user is allowed to switch the output on or off; otherwise, <c>false</c>.
        /// </value>
        [PropertyAttribute(
            "LampCurrentEnabled",
            "DeviceInformationIO_LampCurrentEnabled_Name",
            "Output",
            "DeviceInformationIO_LampCurrentEnabled_Description",
            true,
            SortOrder = 21)]
        public bool LampCurrentEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is allowed to switch the output on or
        /// off.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user is allowed to switch the output on or off; otherwise, <c>false</c>.
        /// </value>
        [PropertyAttribute(
            "LampMaxLifetimeHoursEnabled",
            "DeviceInformationIO_LampMaxLifetimeHoursEnabled_Name",
            "Output",
            "DeviceInformationIO_LampMaxLifetimeHoursEnabled_Description",
            true,
            SortOrder = 22)]
        public bool LampMaxLifetimeHoursEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is allowed to switch the output on or
        /// off.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user is allowed to switch the output on or off; otherwise, <c>false</c>.
        /// </value>
        [PropertyAttribute(
            "LampRemainingHoursEnabled",
            "DeviceInformationIO_LampRemainingHoursEnabled_Name",
            "Output",
            "DeviceInformationIO_LampRemainingHoursEnabled_Description",
            true,
            SortOrder = 23)]
        public bool LampRemainingHoursEnabled { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the runtimes.
        /// </summary>
        /// <param name="context">The initialization context.</param>
        protected override IEnumerable<TagMappedIOFunctionRuntimeBase> CreateRuntimes(TagMappedIOFunctionInitializationContext context)
        {
            // Runtimes are created per device of the controller in this context, not per
            // controller.
            var devices = context.ProcessController.Devices;

            // With no devices, no runtime is produced, so no device tags exist.
            for (int i = 0; i < devices.Count; i++)
            {
                // The index is passed along so that each runtime knows its device's position. With
                // three devices, the runtimes get indexes 0, 1 and 2.
                yield return new DeviceInformationTagMappedIOFunctionRuntime(this, devices[i], i);
            }
        }

        #endregion
    }
}
