/*
 * Publishes one device's identity and health readings as output tags under "Device[n]": name,
 * active profile, serial number, initialization state, each module's type, serial and temperature,
 * and, when such components exist below the device's measurement units, the spectrometer interface
 * temperature and lamp readings. RegisterTags decides which tags exist and caches the modules,
 * interface channel and lamp status it finds. SubscribeToEvents attaches handlers to those cached
 * objects and writes every tag once; after that, handlers rewrite single tags as status values
 * change. UnsubscribeFromEvents removes handlers using the same fields and flags, so these must
 * match what SubscribeToEvents saw.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables.StatusValues;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace CALREFEN.Toolkit.Composables
{
    public class DeviceInformationTagMappedIOFunctionRuntime : TagMappedIOFunctionRuntimeBase
    {
        #region Constants

        /// <summary>
        /// Formatted with the device index plus one, so index 0 gives "Device[1]". All other tags
        /// of this runtime are registered below that base path.
        /// </summary>
        public const string BaseNameFormat = "Device[{0}]";
        public const string NameTagName = "Name";
        public const string ProfileNameTagName = "Profile";
        public const string InitializedTagName = "Initialized";
        public const string DeviceSerialNumberTagName = "SerialNumber";

        public const string ModuleBaseNameFormat = "Module[{0}]";
        public const string ModuleTypeTagName = "Type";
        public const string ModuleSerialNumberTagName = "SerialNumber";
        /// <summary>
        /// Besides naming the module temperature tag suffix, this value is compared with status
        /// value names in the spectrometer interface handler. Changing it therefore also changes
        /// which event updates that tag.
        /// </summary>
        public const string ModuleTemperatureTagName = "Temperature";

        public const string SpectrometerInterfaceTemperatureTagName = "SpectrometerInterface.Temperature";

        public const string LampTemperatureTagName = "Lamp.Temperature";
        public const string LampVoltageTagName = "Lamp.VoltageMv";
        public const string LampCurrentTagName = "Lamp.CurrentMa";
        public const string LampMaxLifeTimeHoursTagName = "Lamp.MaxLifeTimeHours";
        public const string LampRemainingHoursTagName = "Lamp.RemainingHours";

        #endregion
        #region Private fields

        /// <summary>
        /// Maps each discovered module to its "Module[k]" path. RegisterTags fills it, and the
        /// module handler and WriteTags read it. If the same module is reached through two spectrum
        /// sources, it keeps the later path while tags are registered under both.
        /// </summary>
        private readonly Dictionary<SpectralModuleBase, string> _modules = new Dictionary<SpectralModuleBase, string>();

        /// <summary>
        /// Taken from the first matching spectral unit parameter. It stays null when the device has
        /// none, and that null is what WriteTags writes to the serial tag.
        /// </summary>
        private string _deviceSerial;
        /// <summary>
        /// Null when the interface temperature is disabled or no channel was found. A null value
        /// means no tag, no subscription and no writes for it.
        /// </summary>
        private Driver.Spectrometer.Centaurus.CenSpectrometerInterfaceTemperatureChannel _spectrometerInterfaceTemperatureChannel;
        /// <summary>
        /// Null when every lamp flag is off or no lamp status was found. The lamp tags,
        /// subscription and writes all depend on it being set.
        /// </summary>
        private ILampControlStatus _lampStatus;

        #endregion
        #region Initialization/Termination

        /// <summary>
        /// Index is zero-based here and turned one-based only in the tag path.
        /// </summary>
        public DeviceInformationTagMappedIOFunctionRuntime(DeviceInformationTagMappedIOFunction function, IDevice device, int index)
        {
            Function = function;
            Device = device;
            Index = index;
        }

        #endregion
        #region ITagView

        [ExcludeFromCodeCoverage]
        public DeviceInformationTagMappedIOFunction Function { get; }

        [ExcludeFromCodeCoverage]
        public IDevice Device { get; }

        [ExcludeFromCodeCoverage]
        public int Index { get; }

        protected override void RegisterTags()
        {
            BasePath = new[] { string.Format(CultureInfo.InvariantCulture, BaseNameFormat, Index + 1) };
            RegisterOutputTag<string>(NameTagName, Function.NameEnabled);
            // The profile tag exists only for profiled devices. WriteTags applies the same type
            // test, so it writes the profile only where the tag was registered.
            if (Device is ProfiledDevice)
            {
                RegisterOutputTag<string>(ProfileNameTagName, Function.ProfileNameEnabled);
            }

            RegisterOutputTag<string>(DeviceSerialNumberTagName, Function.DeviceSerialEnabled);
            RegisterOutputTag<bool>(InitializedTagName, Function.InitializedEnabled);

            // Keeps the process controller's current unit parameters whose DeviceName matches this
            // device and that are spectral. Their SourceID values pick the measurement units under
            // the device, so units not referenced there contribute no modules, channel or lamp.
            var spectralUnitParameters = InitializationContext.ProcessController.GetCurrentUnitParameter()
                                                              .Where(x => x.DeviceName == Device.Name)
                                                              .OfType<SpectralUnitParameter>()
                                                              .ToList();
            var unitIds = spectralUnitParameters.Select(x => x.SourceID).ToList();

            var measurementUnits = Device.FindChildComponentsOfTypeRecursive<SpectralMeasurementUnitBase>()
                                         .Where(x => unitIds.Contains(x.UniqueID))
                                         .ToList();

            _deviceSerial = spectralUnitParameters.FirstOrDefault()?.DeviceSerial;

            // Cleared so that a repeated registration does not carry over modules from an earlier
            // pass.
            _modules.Clear();
            // Modules are listed in unit order, then by spectrum source within each unit. Cast
            // throws InvalidCastException if a source's Module is not a SpectralModuleBase.
            var modules = measurementUnits.SelectMany(x => x.FindChildComponentsOfTypeRecursive<SpectralSpectrumSource>())
                                          .Select(x => x.Module)
                                          .Cast<SpectralModuleBase>()
                                          .ToList();
            for (var moduleIndex = 0; moduleIndex < modules.Count; ++moduleIndex)
            {
                var module = modules[moduleIndex];
                // The third module found becomes "Module[3]". Numbering restarts at 1 for each
                // device runtime.
                var path = string.Format(CultureInfo.InvariantCulture, ModuleBaseNameFormat, moduleIndex + 1);

                _modules[module] = path;

                RegisterOutputTag<string>(path + ".Type", Function.ModuleTypeEnabled);
                RegisterOutputTag<string>(path + ".SerialNumber", Function.ModuleSerialEnabled);

                // The temperature tag exists only for modules that report control status. The same
                // test is repeated when subscribing, in the handler and in WriteTags.
                if (module is IModuleControlStatus)
                {
                    RegisterOutputTag<double>(path + ".Temperature", Function.ModuleTemperatureEnabled);
                }
            }

            // Searched only when the function enables it, and only the first channel across all
            // units is used. The tag is registered as enabled because the flag was already checked
            // here.
            _spectrometerInterfaceTemperatureChannel = Function.SpectrometerInterfaceTemperatureEnabled
                ? measurementUnits.SelectMany(x => x.FindChildComponentsOfTypeRecursive<Driver.Spectrometer.Centaurus.CenSpectrometerInterfaceTemperatureChannel>()).FirstOrDefault()
                : null;
            if (_spectrometerInterfaceTemperatureChannel != null)
                RegisterOutputTag<double>(SpectrometerInterfaceTemperatureTagName, true);

            // Searched if any of the five lamp flags is on, and only the first lamp status found
            // is used. Once a lamp is found, all five tags are registered, each with its own flag.
            _lampStatus = Function.LampCurrentEnabled || Function.LampTemperatureEnabled || Function.LampVoltageEnabled ||
                          Function.LampMaxLifetimeHoursEnabled || Function.LampRemainingHoursEnabled
                ? measurementUnits.SelectMany(x => x.FindChildComponentsOfTypeRecursive<ILampControlStatus>()).FirstOrDefault()
                : null;
            if (_lampStatus != null)
            {
                RegisterOutputTag<double>(LampTemperatureTagName, Function.LampTemperatureEnabled);
                RegisterOutputTag<double>(LampVoltageTagName, Function.LampVoltageEnabled);
                RegisterOutputTag<double>(LampCurrentTagName, Function.LampCurrentEnabled);
                RegisterOutputTag<double>(LampMaxLifeTimeHoursTagName, Function.LampMaxLifetimeHoursEnabled);
                RegisterOutputTag<double>(LampRemainingHoursTagName, Function.LampRemainingHoursEnabled);
            }
        }

        protected override void SubscribeToEvents()
        {
            if (Device is StatusValueProvidingComposable sp)
            {
                // Status value output is switched on before subscribing, because the handler
                // relies on the device's "Active Profile" and "IsInitialized" values.
                sp.EnableStatusValueOutput(true);
                sp.StatusValueChangedEvent += OnDeviceStatusValueChanged;
            }

            // Module handlers are attached only when module temperature is enabled, and only to
            // modules that report control status.
            if (Function.ModuleTemperatureEnabled)
            {
                foreach (var module in _modules.Keys.Where(x => x is IModuleControlStatus))
                    module.StatusValueChangedEvent += OnModuleStatusValueChanged;
            }

            if (_spectrometerInterfaceTemperatureChannel != null)
                _spectrometerInterfaceTemperatureChannel.StatusValueChangedEvent += OnSpectrometerInterfaceStatusValueChanged;

            // The lamp handler is attached only when the lamp status object also raises status
            // value events. Otherwise the lamp tags keep the values from the last full write.
            if (_lampStatus is StatusValueProvidingComposable lsp)
                lsp.StatusValueChangedEvent += OnLampStatusStatusValueChanged;

            // All tags are written once after subscribing, so they hold current values before the
            // first change arrives.
            WriteTags();
        }

        protected override void UnsubscribeFromEvents()
        {
            // Only the handler is removed; status value output stays enabled on the device.
            if (Device is StatusValueProvidingComposable sp)
            {
                sp.StatusValueChangedEvent -= OnDeviceStatusValueChanged;
            }

            // Must see the same flag and module set as SubscribeToEvents so that it removes
            // exactly the handlers that were added.
            if (Function.ModuleTemperatureEnabled)
            {
                foreach (var module in _modules.Keys.Where(x => x is IModuleControlStatus))
                    module.StatusValueChangedEvent -= OnModuleStatusValueChanged;
            }

            if (_spectrometerInterfaceTemperatureChannel != null)
                _spectrometerInterfaceTemperatureChannel.StatusValueChangedEvent -= OnSpectrometerInterfaceStatusValueChanged;

            if (_lampStatus is StatusValueProvidingComposable lsp)
                lsp.StatusValueChangedEvent -= OnLampStatusStatusValueChanged;
        }

        #endregion
        #region Private methods

        private void OnDeviceStatusValueChanged(StatusValueProvidingComposable statusValueProvidingComposable, StatusValue statusValue, bool synchronousNotification)
        {
            if (statusValueProvidingComposable != Device)
                return;

            // A profile change is handed to ReInit(true). An initialization change rewrites every
            // tag, not just Initialized. Any other status value name is ignored.
            switch (statusValue.Description.Name)
            {
            case "Active Profile":
                ReInit(true);
                break;

            case "IsInitialized":
                WriteTags();
                break;
            }
        }

        private void OnModuleStatusValueChanged(StatusValueProvidingComposable statusValueProvidingComposable, StatusValue statusValue, bool synchronousNotification)
        {
            // Reacts only to "Module Temperature" from a module that reports control status. The
            // dictionary lookup below throws KeyNotFoundException for an unknown module;
            // subscribing only to dictionary keys keeps that from happening.
            if ((statusValue.Description.Name != "Module Temperature") ||
                (!(statusValueProvidingComposable is SpectralModuleBase module)) ||
                (!(module is IModuleControlStatus msi)))
                return;

            WriteTag(_modules[module] + ".Temperature", msi.TemperatureInC);
        }

        private void OnSpectrometerInterfaceStatusValueChanged(StatusValueProvidingComposable statusValueProvidingComposable, StatusValue statusValue, bool synchronousNotification)
        {
            // Reacts only to a status value named "Temperature" that comes from the cached
            // interface channel.
            if (statusValue.Description.Name != ModuleTemperatureTagName || statusValueProvidingComposable != _spectrometerInterfaceTemperatureChannel)
                return;

            WriteTag(SpectrometerInterfaceTemperatureTagName, _spectrometerInterfaceTemperatureChannel.Temperature);
        }

        private void OnLampStatusStatusValueChanged(StatusValueProvidingComposable statusValueProvidingComposable, StatusValue statusValue, bool synchronousNotification)
        {
            if (statusValueProvidingComposable != _lampStatus)
                return;

            // Voltage and current are converted to double to match the double tags registered for
            // them.
            switch (statusValue.Description.Name)
            {
            case "Lamp Temperature":
                WriteTag(LampTemperatureTagName, _lampStatus.TemperatureInC);
                break;

            case "Lamp Voltage":
                WriteTag(LampVoltageTagName, (double)_lampStatus.VoltageMv);
                break;

            case "Lamp Current Drain":
                WriteTag(LampCurrentTagName, (double)_lampStatus.CurrentMa);
                break;

            // Either lifetime value rewrites both the maximum and the remaining tags, since the
            // remaining hours depend on both.
            case "Lamp Maximum Life Time":
            case "Lamp Life Time":
                WriteTag(LampMaxLifeTimeHoursTagName, (double)_lampStatus.MaximumLifeTimeHours);
                // Remaining hours are the maximum minus the used hours, clamped at zero. A maximum
                // of 1000 with 300 used gives 700; with 1200 used it gives 0, not -200.
                WriteTag(LampRemainingHoursTagName, System.Math.Max(0d, (double)_lampStatus.MaximumLifeTimeHours - (double)_lampStatus.CurrentLifeTimeHours));
                break;
            }
        }

        private void WriteTags()
        {
            WriteTag(NameTagName, Device.Name);
            if (Device is ProfiledDevice profiledDevice)
            {
                var activeProfile = profiledDevice.ActiveProfile;
                // Written as null when there is no active profile; otherwise the profile's
                // localizable text is converted to a string.
                WriteTag(ProfileNameTagName, activeProfile != null ? (string)activeProfile.ToLocalizableText() : null);
            }
            WriteTag(DeviceSerialNumberTagName, _deviceSerial);
            // Hard cast: throws InvalidCastException if the device does not implement
            // IIsInitialized.
            WriteTag(InitializedTagName, ((IIsInitialized)Device).IsInitialized);

            foreach (var kvp in _modules)
            {
                var module = kvp.Key;
                var path = kvp.Value;

                // The type tag holds the text form of the module's spectral range.
                WriteTag(path + ".Type", module.SpectralRange.ToString());
                WriteTag(path + ".SerialNumber", module.ModuleSerial);
                if (module is IModuleControlStatus moduleStatus)
                    WriteTag(path + ".Temperature", moduleStatus.TemperatureInC);
            }

            if (_spectrometerInterfaceTemperatureChannel != null)
                WriteTag(SpectrometerInterfaceTemperatureTagName, _spectrometerInterfaceTemperatureChannel.Temperature);

            // Uses the same formulas as the lamp handler, so a full rewrite and a single update
            // produce equal values.
            if (_lampStatus != null)
            {
                WriteTag(LampTemperatureTagName, _lampStatus.TemperatureInC);
                WriteTag(LampVoltageTagName, (double)_lampStatus.VoltageMv);
                WriteTag(LampCurrentTagName, (double)_lampStatus.CurrentMa);
                WriteTag(LampMaxLifeTimeHoursTagName, (double)_lampStatus.MaximumLifeTimeHours);
                WriteTag(LampRemainingHoursTagName, System.Math.Max(0d, (double)_lampStatus.MaximumLifeTimeHours - (double)_lampStatus.CurrentLifeTimeHours));
            }
        }

        #endregion
    }
}
