/*
 * Forwards spectrometer-wide settings to the spectral measurement unit, the multiplexer, the lamps
 * or the spectrometer frame, and falls back to fixed defaults when these parts are missing.
 * Enabled and initialized state are derived from the child measurement units and digital I/O
 * channels. The device profile is read from or written to either a Cen frame or a simulated frame,
 * and deleting it on hardware requires the profile to be empty first. A device dump initializes
 * the device when needed and writes device info, the profile, per-module data and per-address
 * descriptors into one directory. DeviceDumpHw then zips those files, keeps a copy in the device
 * data directory and always removes the temporary directory.
 */
#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Core;
using CALREFEN.Composables.Interface;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Centaurus.UpdateService;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables.Errors;
using CALREFEN.Driver.Core.HelperClasses;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;
using CALREFEN.Hardware.Centaurus;
using CALREFEN.Hardware.Centaurus.Utility;
using CALREFEN.IO.Extensions;
using CALREFEN.Math;
using CALREFEN.Math.Compensation;

#endregion

namespace CALREFEN.Driver.Spectrometer
{
    public abstract partial class SpectrometerDeviceBase : DeviceBase, ISpectrometerDevice
    {
        #region Properties

        /// <summary>
        /// Shown read-only but persisted. GetDeviceDump uses it for the "SN" file name prefix, and
        /// DeviceDumpHw uses it to pick the device data directory.
        /// </summary>
        [Property(name: "DeviceSerial",
                              displayName: "Device serial number",
                              category: PropertyCategory.General,
                              description: "",
                              defaultValue: "",
                              SortOrder = 10005,
                              IsReadonly = true,
                              IsPersisted = true)]
        public string DeviceSerial { get; set; }

        /// <summary>
        /// Delegates to the connection composable of the spectral unit. The getter returns null
        /// when there is no unit or no connection.
        /// </summary>
        public override string DeviceAddress
        {
            get
            {
                return SpectralUnit?.GetConnectionComposable()?.DeviceAddress;
            }
            set
            {
                IConnection connection = SpectralUnit?.GetConnectionComposable();
                // Comparing with true also covers a null connection. The value is silently dropped
                // when there is no connection or the connection does not allow address changes.
                if (connection?.CanChangeDeviceAddress == true)
                {
                    connection.DeviceAddress = value;
                }
            }
        }


        [Property("InterpolatedWaveUsage", "Use interpolation", "Wavelength settings",
            displayDescriptor: "UseInterpolation_Description",
            defaultValue: false,
            IsVisible = false, IsPersisted = false, SortOrder = 4)]
        public virtual bool UseInterpolatedResultWavelengths
        {
            get
            {
                // Without a spectral unit this reads as false. A unit that does not implement
                // IInterpolationSettings makes the cast throw InvalidCastException.
                return SpectralUnit != null && ((IInterpolationSettings)SpectralUnit).UseInterpolatedResultWavelengths;
            }
            set
            {
                // Without a spectral unit the assigned value is discarded, so a later read returns
                // false.
                if (SpectralUnit != null)
                {
                    ((IInterpolationSettings)SpectralUnit).UseInterpolatedResultWavelengths = value;
                }
            }
        }


        /// <summary>
        /// The device counts as initialized as soon as any one child is initialized. Measurement
        /// units are checked first, then digital inputs, then digital outputs.
        /// </summary>
        public override bool IsInitialized
        {
            get
            {
                if (MeasurementUnits != null)
                    // if at least one of children is initialized then we are initialized
                    if (MeasurementUnits.Any(p => p.IsInitialized))
                    {
                        return true;
                    }

                // The null-coalescing empty collection lets a missing channel collection iterate
                // as empty instead of throwing.
                foreach (var di in DigitalInputChannels ?? new ComposableCollection<IDigitalInputChannel>())
                {
                    var di_up = new List<IComposable>();
                    di.FindRootOrParentOfType<ISpectrometerDevice>(di_up);
                    // A channel is considered only when the list filled by FindRootOrParentOfType
                    // holds nothing but ISpectrometerDevice entries, or is empty. A channel with
                    // any other composable in that list is skipped even if it is initialized.
                    if (di_up.Where(x => !(x is ISpectrometerDevice)).ToList().Count <= 0)
                    {
                        if (di.IsInitialized)
                        {
                            return true;
                        }
                    }
                }

                foreach (var @do in DigitalOutputChannels ?? new ComposableCollection<IDigitalOutputChannel>())
                {
                    var do_up = new List<IComposable>();
                    @do.FindRootOrParentOfType<ISpectrometerDevice>(do_up);
                    if (do_up.Where(x => !(x is ISpectrometerDevice)).ToList().Count <= 0)
                    {
                        if (@do.IsInitialized)
                        {
                            return true;
                        }
                    }
                }

                // Reached when there are no initialized measurement units and no qualifying
                // initialized channels, including the case where every collection is null.
                return false;
            }
        }

        [Property("StreamIsAcceleratedByHw", "Streaming accelerated",
            "Hardware Settings", "StreamIsAcceleratedByHw_Description", false, SortOrder = 10006, IsVisible = false)]
        public virtual bool StreamIsAcceleratedByHw
        {
            get
            {
                // Without a spectral unit, hardware-accelerated streaming is reported as off and
                // writes are ignored.
                if (SpectralUnit == null)
                {
                    return false;
                }
                return SpectralUnit.IsStreamModeAcceleratedByHardware;
            }
            set
            {
                if (SpectralUnit == null)
                {
                    return;
                }
                SpectralUnit.IsStreamModeAcceleratedByHardware = value;
            }
        }

        [Property("IsEnabled", "Enabled", PropertyCategory.General, "Enabled_Description",
            IsPersisted = false, IsVisible = false)]
        public override bool IsEnabled
        {
            get
            {
                // Unlike IsInitialized, every digital channel counts here, with no check on its
                // parents.
                if (MeasurementUnits != null)
                    // if at least one of children is enabled then we are enabled
                    if (MeasurementUnits.Any(p => p.IsEnabled))
                    {
                        return true;
                    }

                if (DigitalInputChannels != null)
                {
                    if (DigitalInputChannels.Any(p => p.IsEnabled))
                    {
                        return true;
                    }
                }

                if (DigitalOutputChannels != null)
                {
                    if (DigitalOutputChannels.Any(p => p.IsEnabled))
                    {
                        return true;
                    }
                }

                return false;
            }

            set
            {
                // Only children of type InitializableComposableBase receive the value. Children of
                // other types keep their own state, and the getter may still report true through
                // them.
                foreach (InitializableComposableBase child in GetChildComponents().OfType<InitializableComposableBase>())
                {
                    child.IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// Re-declares the property only to make it visible. Reading and writing are left entirely
        /// to the base implementation.
        /// </summary>
        [Property("IsEnabledMultiple", "Enabled", PropertyCategory.General, "Enabled_Description",
            IsPersisted = false, IsVisible = true)]
        public override bool? IsEnabledMultiple
        {
            get
            {
                return base.IsEnabledMultiple;
            }

            set
            {
                base.IsEnabledMultiple = value;
            }
        }

        [Property("DefaultMeasuringBeamState", "Default state of measuring beam", "Hardware Settings", "DefaultMeasuringBeamState_Description",
                              MeasuringBeamState.Off, SortOrder = 5, IsPersisted = false)]
        public virtual MeasuringBeamState DefaultMeasuringBeamState
        {
            get
            {
                // The getter reads only SpectralUnit, while the setter writes every
                // ISpectralMeasurementUnit in MeasurementUnits. After a write, the getter
                // therefore shows the new value only if SpectralUnit is one of those units.
                if (SpectralUnit != null)
                {
                    return SpectralUnit.DefaultMeasuringBeamState;
                }
                return MeasuringBeamState.Off;
            }
            set
            {
                if (MeasurementUnits == null)
                {
                    return;
                }
                foreach (ISpectralMeasurementUnit spectralUnit in MeasurementUnits?.OfType<ISpectralMeasurementUnit>())
                {
                    spectralUnit.DefaultMeasuringBeamState = value;
                }
            }
        }

        public virtual string ActiveProfile
        {
            get
            {
                // The device name is the only profile. ActiveProfileList is therefore always a
                // one-element array holding that name.
                return Name;
            }

            set
            {
            }
        }

        public virtual string[] ActiveProfileList
        {
            get
            {
                return new[] { ActiveProfile };
            }
        }

        /// <summary>
        /// Lookup order is multiplexer first, then continuous lamp, then a constant of 100 ms when
        /// neither exists.
        /// </summary>
        [Property("DeviceSwitchingTimeMs", "Switching on time", "Hardware Settings", "Switching time for lamp/shutter/multiplexer in milliseconds",
                      200U, IsPersisted = false, IsVisible = true)]
        public virtual uint LampShutterSwitchingTimeMs
        {
            get
            {
                var mux = GetMultiplexer() as SpectralMultiplexerBase;
                if (mux != null)
                {
                    return mux.SwitchDelayMs;
                }
                var lamp = GetContinousLamp() as SpectralContinuousLampBase;
                if (lamp != null)
                {
                    // A lamp with a shutter reports its shutter opening delay. A lamp without a
                    // shutter reports its switch-on delay.
                    if (lamp.LampHasShutter)
                    {
                        return lamp.ShutterOpenDelay;
                    }
                    else
                    {
                        return lamp.LampSwitchOnDelay;
                    }
                }
                return 100;
            }
            set
            {
                var mux = GetMultiplexer() as SpectralMultiplexerBase;
                if (mux != null)
                {
                    mux.SwitchDelayMs = value;
                }
                else
                {
                    var lamp = GetContinousLamp() as SpectralContinuousLampBase;
                    if (lamp != null)
                    {
                        // Both delays receive the same value whether or not the lamp has a
                        // shutter, so the getter reads back the written value in either case. For
                        // example, writing 250 to a shutterless lamp sets both delays to 250, and
                        // the getter returns LampSwitchOnDelay = 250.
                        lamp.ShutterOpenDelay
                          =
                           lamp.LampSwitchOnDelay
                          =
                           value;
                    }
                }
            }
        }

        [Property("DeviceSwitchingOffTimeMs", "Switching off time", "Hardware Settings", "Switching time for lamp/shutter/multiplexer in milliseconds",
                      200U, IsPersisted = false, IsVisible = true)]
        public virtual uint LampShutterSwitchingOffTimeMs
        {
            get
            {
                // The multiplexer has a single SwitchDelayMs that the on-time property also uses.
                // With a multiplexer present, writing either property changes both: for example,
                // setting the off time to 300 makes LampShutterSwitchingTimeMs read 300 as well.
                var mux = GetMultiplexer() as SpectralMultiplexerBase;
                if (mux != null)
                {
                    return mux.SwitchDelayMs;
                }
                var lamp = GetContinousLamp() as SpectralContinuousLampBase;
                if (lamp != null)
                {
                    if (lamp.LampHasShutter)
                    {
                        return lamp.ShutterCloseDelay;
                    }
                    else
                    {
                        return lamp.LampSwitchOffDelay;
                    }
                }
                return 100;
            }
            set
            {
                var mux = GetMultiplexer() as SpectralMultiplexerBase;
                if (mux != null)
                {
                    mux.SwitchDelayMs = value;
                }
                else
                {
                    var lamp = GetContinousLamp() as SpectralContinuousLampBase;
                    if (lamp != null)
                    {
                        // Same pattern as the on-time setter: the shutter closing delay and the
                        // switch-off delay are kept equal.
                        lamp.ShutterCloseDelay
                          =
                           lamp.LampSwitchOffDelay
                          =
                           value;
                    }
                }
            }
        }

        [Property("LampHwTypeCen", "Lamp Type", "Hardware Reference", "LampType_Description",
                      SpectralContinuousLampBase.LampTypeContinousCen.Unspecified,
                      IsPersisted = false, IsVisible = false)]
        public SpectralContinuousLampBase.LampTypeContinousCen LampTypeContinousCen
        {
            get
            {
                // GetLampType returns Unspecified when there is no continuous lamp.
                return GetLampType(GetContinousLamp(), SpectralContinuousLampBase.LampTypeContinousCen.Unspecified);
            }
            set
            {
                var lamp = GetContinousLamp();
                // The raw value 13 is mapped to OFRA10 before validation. Any other number outside
                // the enum becomes Unspecified, so SetLampType receives only defined members from
                // this setter.
                if (value == (SpectralContinuousLampBase.LampTypeContinousCen)13)
                {
                    value = SpectralContinuousLampBase.LampTypeContinousCen.OFRA10;
                }
                else if (!Enum.IsDefined(typeof(SpectralContinuousLampBase.LampTypeContinousCen), value))
                {
                    value = SpectralContinuousLampBase.LampTypeContinousCen.Unspecified;
                }
                SetLampType(lamp, value);
            }
        }

        [Property("LampHwType600", "Lamp Type", "Hardware Reference", "LampType_Description",
                      SpectralContinuousLampBase.LampTypeContinous600.Unspecified,
                      IsPersisted = false, IsVisible = false)]
        public SpectralContinuousLampBase.LampTypeContinous600 LampTypeContinous600
        {
            get
            {
                return GetLampType(GetContinousLamp(), SpectralContinuousLampBase.LampTypeContinous600.Unspecified);
            }
            // Unlike the Cen variant, the value is passed to SetLampType without remapping or
            // checking that it is defined in the enum.
            set
            {
                var lamp = GetContinousLamp();
                SetLampType(lamp, value);
            }
        }

        [Property("LampHwTypeGarmerio", "Lamp Type", "Hardware Reference", "LampType_Description",
                      SpectralContinuousLampBase.LampTypeContinousGarmerio.Unspecified,
                      IsPersisted = false, IsVisible = false)]
        public SpectralContinuousLampBase.LampTypeContinousGarmerio LampTypeContinousGarmerio
        {
            get
            {
                return GetLampType(GetContinousLamp(), SpectralContinuousLampBase.LampTypeContinousGarmerio.Unspecified);
            }
            set
            {
                var lamp = GetContinousLamp();
                SetLampType(lamp, value);
            }
        }

        [Property("LampHwTypeManual", "Lamp Type", "Hardware Reference", "LampType_Description",
                      SpectralContinuousLampBase.LampTypeContinousManual.Unspecified,
                      IsPersisted = false, IsVisible = false)]
        public SpectralContinuousLampBase.LampTypeContinousManual LampTypeContinousManual
        {
            get
            {
                return GetLampType(GetContinousLamp(), SpectralContinuousLampBase.LampTypeContinousManual.Unspecified);
            }
            set
            {
                var lamp = GetContinousLamp();
                SetLampType(lamp, value);
            }
        }

        [Property("LampHwTypeFlash600", "Lamp Type", "Hardware Reference", "LampType_Description",
                      SpectralFlashLampBase.LampTypeFlash600.Unspecified,
                      IsPersisted = false, IsVisible = false)]
        public SpectralFlashLampBase.LampTypeFlash600 LampTypeFlash600
        {
            get
            {
                // Reads from the flash lamp instead of the continuous lamp, with Unspecified as
                // the fallback.
                return GetLampType(GetFlashLamp(), SpectralFlashLampBase.LampTypeFlash600.Unspecified);
            }
            set
            {
                var lamp = GetFlashLamp();
                SetLampType(lamp, value);
            }
        }

        [Property("Calib_DeviceProfile",
                              "Device profile",
                              PropertyCategory.AdvancedSettings,
                              "",
                              null,
                              EditorType = EditorType.FileNameEditor,
                              FileExtensions = new[] { "Configuration Files", "oscx" },
                              IsPersisted = false,
                              IsVisible = false,
                              IsReadonly = true,
                              SortOrder = 1000

                              )]

        public virtual NamedByteData DeviceProfile
        {
            get
            {
                // The frame is fetched once and tested first as a Cen frame, then as a simulated
                // frame. Any other frame type, or no frame at all, yields null.
                var spectrometerFrame = GetSupportedSpectrometerFrame();
                {
                    var cenFrame = spectrometerFrame as CenSpectrometerFrame;
                    if (cenFrame != null)
                    {
                        return cenFrame.DeviceProfile;
                    }
                }

                {
                    var simFrame = spectrometerFrame as SimSpectrometerFrame;
                    if (simFrame != null)
                    {
                        return simFrame.DeviceProfile;
                    }
                }
                return null;
            }

            set
            {
                var spectrometerFrame = GetSupportedSpectrometerFrame();
                // Assigning to an unsupported frame, or when there is no frame, is silently
                // ignored.
                if (spectrometerFrame == null)
                {
                    return;
                }

                {
                    var cenFrame = spectrometerFrame as CenSpectrometerFrame;
                    if (cenFrame != null)
                    {
                        cenFrame.DeviceProfile = value;
                    }
                }

                {
                    var simFrame = spectrometerFrame as SimSpectrometerFrame;
                    if (simFrame != null)
                    {
                        simFrame.DeviceProfile = value;
                    }
                }
            }
        }
        #endregion Properties

        #region DeviceProfile Handling

        /// <summary>
        /// Precondition: DeviceProfile must already be cleared. Otherwise a ComposableException is
        /// thrown before any hardware access. Frames other than Cen or simulated frames are
        /// rejected.
        /// </summary>
        public virtual void DeleteDeviceProfileOnHardware()
        {
            var frame = GetSupportedSpectrometerFrame();
            if (frame is CenSpectrometerFrame || frame is SimSpectrometerFrame)
            {
                if (NamedByteData.HasData(DeviceProfile))
                {
                    throw new ComposableException("Device profile information still exists on device " + Name);
                }

                try
                {
                    // Pushes the frame's current CalibrationParameter back to the frame through
                    // SetParameter.
                    frame.SetParameter(frame.CalibrationParameter);
                    var u = MeasurementUnits.FirstOrDefault() as ISpectralMeasurementUnit;
                    // Only the first measurement unit's VIS_NIR_600 transmission source is
                    // checked. If the unit, the source or a SpectralModuleBase module is missing,
                    // the WaveTrace cleanup is skipped without error.
                    var s = u?.SpectrumSources.FirstOrDefault(x => x.SpectralType == SpectralMeasurementChannelType.Transmission && x.SpectralRange == SpectralRange.VIS_NIR_600);
                    var m = s?.Module as SpectralModuleBase;
                    if (m != null)
                    {
                        WaveTrace.RemoveHardwareSpecificData(m);
                    }
                }
                catch (Exception ex)
                {
                    // Every failure in the write or cleanup is reported as a storage error. Only
                    // the message is carried over, and the original exception is not attached.
                    throw new OmcCmdlineException(ex.Message, OmcCmdlineErrors.Storage);
                }
            }
            else
            {
                throw new ComposableException("No valid spectrometer frame available");
            }
        }
        #endregion DeviceProfile Handling
       
        #region Device dump

        /// <summary>
        /// Returns true when every step succeeded. On failure, deviceSerial is null and the error
        /// is only logged. resultingFiles keeps every file added before the failure, so callers can
        /// still use a partial dump.
        /// </summary>
        public virtual bool GetDeviceDump(string rootDir, DateTime dateTime, List<string> resultingFiles, out string deviceSerial)
        {
            bool bResult;
            // Every file of one dump shares this year-month-day and hour-minute-second stamp, so
            // the files can be grouped.
            var fileTimeString = $"{dateTime:yyyyMMdd-HHmmss}";
            // The two settings and the initialized state are captured so the finally block can
            // undo whatever this call changes.
            var savedIgnoreCertificateErrors = IgnoreCertificateErrors;
            var savedCheckProfileCompatibility = CheckProfileCompatibility;
            var wasInitialized = IsInitialized;
            try
            {
                if (!wasInitialized)
                {
                    // Certificate errors and profile compatibility checks are relaxed only when
                    // this call performs the initialization itself.
                    IgnoreCertificateErrors = true;
                    CheckProfileCompatibility = false;
                    Init();
                }
                deviceSerial = DeviceSerial;
                // A serial of "1234" gives the prefix "Device_SN1234_". A blank serial falls back
                // to the quoted name, for example "Device_'Spec1'_".
                var prefixDevice = "Device_" + (string.IsNullOrWhiteSpace(deviceSerial) ? "'" + Name + "'" : "SN" + deviceSerial) + "_";
                string filename;

                // Get device infos:
                filename = Path.Combine(rootDir, prefixDevice + "DeviceInfo_" + fileTimeString + ".txt");
                GetDeviceInfo(filename);
                resultingFiles.Add(filename);

                // Get factory default
                if (NamedByteData.HasData(DeviceProfile))
                {
                    filename = Path.Combine(rootDir, prefixDevice + "FactoryDefault_" + fileTimeString + ".oscx");
                    DeviceProfile.Save(filename);
                    resultingFiles.Add(filename);
                }

                // Get general calibration/descriptor data for all modules
                DumpModulesWithDeviceProperties(rootDir, prefixDevice, fileTimeString, resultingFiles);

                // Get descriptors of all possible can addresses
                DumpDescriptorsForCanAdresses(rootDir, prefixDevice, fileTimeString, resultingFiles);
                bResult = true;
            }
            catch (Exception commEx)
            {
                Logger.Error(commEx.Message);
                bResult = false;
                deviceSerial = null;
            }
            finally
            {
                IgnoreCertificateErrors = savedIgnoreCertificateErrors;
                CheckProfileCompatibility = savedCheckProfileCompatibility;
                // DeInit runs only when this call brought the device up, so a device that was
                // already initialized stays initialized. If Init threw before completing,
                // IsInitialized is false and DeInit is not called.
                if (!wasInitialized && IsInitialized)
                {
                    DeInit();
                }
            }
            return bResult;
        }

        /// <summary>
        /// Applies only to Cen frames and returns without output for any other frame. For each CAN
        /// address the interface reports, it writes the descriptors and, for lamp addresses, the
        /// LED device properties.
        /// </summary>
        protected void DumpDescriptorsForCanAdresses(string rootDir, string prefixDevice, string dateTimeAsString, List<string> resultingFiles)
        {
            string filename;
            var frame = GetSupportedSpectrometerFrame() as CenSpectrometerFrame;
            if (frame == null)
            {
                return;
            }

            var ifc = frame.Interface as CenSpectrometerInterfaceBase;
            var sCenServer = ifc.CenServer;
            var canAdresses = ifc.GetAvailableCanAddresses();
            foreach (byte destAdd in canAdresses)
            {
                // Formats the address as two uppercase hex digits, so address 10 gives "Addr0Ah_".
                var descSuffix = $"Addr{destAdd:X2}h_";
                var allPropertiesOfModule = sCenServer.ReadAllDescriptors(destAdd);
                if (allPropertiesOfModule != null && allPropertiesOfModule.Count > 0)
                {
                    filename = Path.Combine(rootDir, prefixDevice + descSuffix + "Descriptors_" + dateTimeAsString + ".xml");

                    var descriptorStore = new DescriptorStore
                    {
                        Properties = allPropertiesOfModule,
                        Name = Path.GetFileNameWithoutExtension(filename),
                    };

                    DescriptorStore.Save(descriptorStore, filename);
                    resultingFiles.Add(filename);
                }

                // Device properties of LED
                if (!DescriptorStore.IsLamp(destAdd))
                {
                    continue;
                }
                PropertyCollection propertiesOfLed;
                // The LED properties file is skipped when the read handshake is anything other
                // than success, or when the collection is null or empty.
                if (sCenServer.ReadDeviceProperties(destAdd, Centaurus.SolvoTia.Constants.DevicePropertyDefinitions.ServiceIds.Led, out propertiesOfLed) != Centaurus.SolvoTia.Constants.DataRwHandshake.DataRwReadWriteSuccess)
                {
                    continue;
                }
                if (propertiesOfLed == null || propertiesOfLed.Count <= 0)
                {
                    continue;
                }
                filename = Path.Combine(rootDir, prefixDevice + descSuffix + "DeviceProperties_" + dateTimeAsString + ".xml");

                var descStore = new DescriptorStore
                {
                    Properties = propertiesOfLed,
                    Name = Path.GetFileNameWithoutExtension(filename),
                };

                DescriptorStore.Save(descStore, filename);
                resultingFiles.Add(filename);
            }
        }

        /// <summary>
        /// Requests modules by index 0, 1, 2, … until GetModule returns null. A module already seen
        /// at an earlier index is skipped, so it is dumped once.
        /// </summary>
        protected void DumpModulesWithDeviceProperties(string rootDir, string prefixDevice, string dateTimeAsString, List<string> resultingFiles)
        {
            var moduleIndex = 0;
            ISpectralModule module;
            var dumpedModules = new List<ISpectralModule>();
            while ((module = GetModule(moduleIndex++)) != null)
            {
                if (dumpedModules.Contains(module))
                {
                    continue;
                }
                dumpedModules.Add(module);
                // Errors are caught per module, so one failing module does not stop the others.
                // Files written for that module before the error stay in resultingFiles.
                try
                {
                    string filename;
                    // For a Cen module the prefix grows to, for example,
                    // "Module_SN77_Addr0Ah_DevId3_" for serial 77, destination address 10 and
                    // device id 3.
                    var prefixModule = "Module_SN" + module.ModuleSerial + "_";
                    (module as SpectralModuleBase)?.SetHardwareArraysFromParameter(); // To "refresh" hw arrays in modules
                    var mod = module as CenSpectrometerModule;
                    if (mod != null)
                    {
                        prefixModule += $"Addr{mod.Frame.DestinationAddress:X2}h_";
                        prefixModule += $"DevId{mod.DeviceId}_";
                        // device properties
                        var allPropertiesOfModule = mod.ReadAllDeviceProperties();
                        if (allPropertiesOfModule != null && allPropertiesOfModule.Count > 0)
                        {
                            filename = Path.Combine(rootDir, prefixDevice + prefixModule + "DeviceProperties_" + dateTimeAsString + ".xml");

                            var descStore = new DescriptorStore
                            {
                                Properties = allPropertiesOfModule,
                                Name = Path.GetFileNameWithoutExtension(filename),
                            };

                            DescriptorStore.Save(descStore, filename);
                            resultingFiles.Add(filename);
                        }
                    }

                    // module information
                    var data = module.CompensationInfoDataOnDevice;
                    // Each of the three data blocks is written as its own .dat file, and only when
                    // it actually holds data.
                    if (NamedByteData.HasData(data))
                    {
                        filename = Path.Combine(rootDir, prefixDevice + prefixModule + "General_" + dateTimeAsString + ".dat");
                        data.Save(filename);
                        resultingFiles.Add(filename);
                    }

                    // straylight
                    data = module.CompensationMatrixOnDevice;
                    if (NamedByteData.HasData(data))
                    {
                        filename = Path.Combine(rootDir, prefixDevice + prefixModule + "DirectedStraylight_" + dateTimeAsString + ".dat");
                        data.Save(filename);
                        resultingFiles.Add(filename);
                    }

                    // compCorVis
                    data = module.SpectralSensitivityInfoOnDevice;
                    if (NamedByteData.HasData(data))
                    {
                        filename = Path.Combine(rootDir, prefixDevice + prefixModule + "SpectralSensitivity_" + dateTimeAsString + ".dat");
                        data.Save(filename);
                        resultingFiles.Add(filename);
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Available only in service mode. Any files produced are returned as one zip inside the
        /// action result.
        /// </summary>
        [ComposableAction(
            "DeviceDumpHw",
            "://L/SDevice dump",
            "://L/SGet device dump from hardware",
            IsServiceModeOnly   = true)]
        public virtual ComposableActionResult DeviceDumpHw(ServiceModeActionParameter parameter)
        {
            var dateTime = CalrefenDateTime.Now;
            // The dump is written to a fresh temporary directory, which the finally block removes
            // on both success and failure.
            var dirForHw = FileSystemUtility.CreateTempDirectory("Calrefen.");

            try
            {
                var resultingFiles = new List<string>();
                NamedByteData zipFile = null;
                string deviceSerial;
                var success = GetDeviceDump(dirForHw, dateTime, resultingFiles, out deviceSerial);
                // The zip is built whenever at least one file exists, even if the dump reported
                // failure, so a partial dump is still returned.
                if (resultingFiles.Count > 0)
                {
                    var fileTimeString = $"{dateTime:yyyyMMdd-HHmmss}";
                    var zipFileName = (string.IsNullOrWhiteSpace(deviceSerial) ? "" : "SN" + deviceSerial + "_") + "DeviceDump_" + fileTimeString + ".zip";
                    zipFile = ZipUtility.GetZipFileAsNamedByteData(zipFileName, resultingFiles);
                    // A copy is stored in the device data directory only when a serial is known,
                    // because that directory is selected by serial.
                    if (!string.IsNullOrEmpty(deviceSerial))
                    {
                        var pathZipFile = Path.Combine(FileSystemUtility.GetDeviceDataDir(deviceSerial), zipFileName);
                        zipFile.Save(pathZipFile);
                    }
                }
                // zipFile stays null when no files were produced. The localized message key
                // follows the success flag.
                return new ComposableActionResult(success, "Device dump".Localize(), (success ? "DeviceDump_Success" : "DeviceDump_Error").Localize(), false, zipFile);
            }
            finally
            {
                try
                {
                    // Errors while deleting the directory are ignored, so they do not replace the
                    // action result.
                    FileSystemUtility.DeleteCompleteDirectory(dirForHw, true);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        #endregion  Device dump

        #region DeviceProfile Handling

        /// <summary>
        /// Makes sure that the references stored in devToCheck's spectrum sources were recorded
        /// with modules that are actually connected to this device. A missing or unknown module
        /// serial throws a ComposableException.
        /// </summary>
        private void CheckModuleData(ISpectrometerDevice devToCheck)
        {
            // get all module serials of modules serials from HW
            var serialNumbersHardware = new List<string>();
            var modulesHardware = new List<ISpectralModule>();
            GetConnectedChildObjectsOfType<ISpectralModule, ISpectralModule>(this, modulesHardware);
            foreach (var m in modulesHardware)
            {
                // Leading zeros are stripped on both sides, and the comparison below ignores case,
                // so "00A12" and "a12" match.
                var s = m.ModuleSerial.TrimLeadingZeros();
                if (!serialNumbersHardware.Contains(s))
                {
                    serialNumbersHardware.Add(s);
                }
            }
            var spectrumSources = new List<SpectralSpectrumSource>();
            GetConnectedChildObjectsOfType<SpectralSpectrumSource, SpectralSpectrumSource>(devToCheck, spectrumSources);
            foreach (var spectrumSource in spectrumSources)
            {
                if (NamedByteData.HasData(spectrumSource.ReferenceData))
                {
                    // Tries each reference buffer index from ReflectanceWhite to DarkBlackGlass.
                    // Only the first reference that exists is checked before the break.
                    for (var refType = (int)ReferenceBufferIndex.ReflectanceWhite; refType <= (int)ReferenceBufferIndex.DarkBlackGlass; refType++)
                    {
                        var spectrum = spectrumSource.ReferenceData.ExtractReference((ReferenceBufferIndex)refType, SpectralMeasurementChannelType.Reflection);
                        if (spectrum != null)
                        {
                            var serial = spectrum.ExtendedInfo?.ListMetaInfoModule.FirstOrDefault()?.SerialNumber?.TrimLeadingZeros();

                            if (string.IsNullOrWhiteSpace(serial))
                            {
                                throw new ComposableException("Contains reference with missing module serial number");
                            }

                            if (serialNumbersHardware.All(item => string.Compare(serial, item, true) != 0))
                            {
                                throw new ComposableException("Contains reference with unknown module serial number '" + serial + "'");
                            }

                            // Checked, so all references will use same modules
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The counterpart of the delete operation. It requires profile data to be present and then
        /// writes the frame's CalibrationParameter. Unsupported frames throw, and write errors
        /// surface as storage errors.
        /// </summary>
        private void SaveDeviceProfileToHardware()
        {
            var frame = GetSupportedSpectrometerFrame();
            if (frame is CenSpectrometerFrame || frame is SimSpectrometerFrame)
            {
                if (!NamedByteData.HasData(DeviceProfile))
                {
                    throw new ComposableException("No usable device profile information available on device " + Name);
                }

                try
                {
                    frame.SetParameter(frame.CalibrationParameter);
                }
                catch (Exception ex)
                {
                    throw new OmcCmdlineException(ex.Message, OmcCmdlineErrors.Storage);
                }
            }
            else
            {
                throw new ComposableException("No valid spectrometer frame available");
            }
        }

        #endregion DeviceProfile Handling
    }
}
