/*
 * Reads, deletes and exports calibration data stored on the spectrometer hardware, and gathers
 * hardware and device information, either as records or as an INI report. Module-level operations
 * walk the modules returned by GetModule by rising index, skip modules already seen, and
 * optionally filter by module serial. Hardware info comes from the update service for Centaurus
 * connections and is built locally for any other connection. Static helpers copy compensations,
 * references or certificates between two devices by pairing their measurement units by index. The
 * INI report initializes the device when needed, writes each section in turn and then restores the
 * device's enabled, initialized and option state.
 */
using CALREFEN.IO.INI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Centaurus.UpdateService;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Interface;

namespace CALREFEN.Driver.Spectrometer
{
    public abstract partial class SpectrometerDeviceBase : DeviceBase, ISpectrometerDevice
    {
        /// <summary>
        /// Clears one kind of stored calibration data; "DeviceProfile" and "FactoryConfiguration"
        /// act on the device profile, while "3S", "DirectedStraylight" and "SpectralSensitivity"
        /// act on module calibration parameters, all matched case-insensitively. Unlike
        /// LoadDataFromDevice, the loop does not stop after a success, so every matching module is
        /// cleared.
        /// </summary>
        public virtual void DeleteDataOnDevice(string entry, string moduleSerial)
        {
            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID, "", Name);
            }
            if (String.Compare(entry, "DeviceProfile", true) == 0 ||
                String.Compare(entry, "FactoryConfiguration", true) == 0)
            {
                // An empty profile is left as it is and nothing is sent to the hardware; either
                // way the call returns without touching any module.
                if (!DeviceProfile.IsEmpty)
                {
                    // The in-memory profile is replaced with an empty one before the hardware copy
                    // is deleted.
                    DeviceProfile = new NamedByteData();
                    DeleteDeviceProfileOnHardware();
                }
                return;
            }

            bool success = false;
            ISpectralModule module;
            var modulesUsed = new List<ISpectralModule>();
            // A null, empty or whitespace serial means every module is used; any other serial is
            // compared case-insensitively but without trimming leading zeros.
            bool compareSerial = !String.IsNullOrWhiteSpace(moduleSerial);
            int i = 0;
            // GetModule is called with rising indices until it returns null, and the same module
            // can appear at more than one index, so modulesUsed makes sure each module is handled
            // once.
            while ((module = GetModule(i++)) != null)
            {
                if (compareSerial && String.Compare(module.ModuleSerial, moduleSerial, true) != 0)
                {
                    continue;
                }
                if (modulesUsed.Contains(module))
                {
                    continue;
                }
                modulesUsed.Add(module);
                // NotSupportedException is passed on to the caller. Any other failure, including
                // an unknown entry, is passed on as well. If no module matches, the caller gets
                // NoMatchingModule.
                try
                {
                    if (String.Compare(entry, "3S", true) == 0)
                    {
                        if (!module.CalibrationParameter.Contains("Calib_ModuleCompensationsGeneral"))
                        {
                            throw new NotSupportedException("Delete on device for entry '" + entry + "' not supported");
                        }

                        // The entry is cleared by setting its value to an empty NamedByteData, and
                        // then the whole calibration parameter set is written back to the module
                        // through SetParameter.
                        module.CalibrationParameter["Calib_ModuleCompensationsGeneral"].Value = new NamedByteData();
                        module.SetParameter(module.CalibrationParameter);
                        success = true;
                    }
                    else if (String.Compare(entry, "DirectedStraylight", true) == 0)
                    {
                        if (!module.CalibrationParameter.Contains("Calib_ModuleCompensationsMatrix"))
                        {
                            throw new NotSupportedException("Delete on device for entry '" + entry + "' not supported");
                        }

                        module.CalibrationParameter["Calib_ModuleCompensationsMatrix"].Value = new NamedByteData();
                        module.SetParameter(module.CalibrationParameter);
                        success = true;
                    }
                    else if (String.Compare(entry, "SpectralSensitivity", true) == 0)
                    {
                        if (!module.CalibrationParameter.Contains("Calib_ModuleSpectralSensitivity"))
                        {
                            throw new NotSupportedException("Delete on device for entry '" + entry + "' not supported");
                        }

                        module.CalibrationParameter["Calib_ModuleSpectralSensitivity"].Value = new NamedByteData();
                        module.SetParameter(module.CalibrationParameter);
                        success = true;
                    }
                    else
                    {
                        throw new DataServiceException(UniqueID, "Unknown entry '" + entry + "'", Name);
                    }
                }
                catch (NotSupportedException)
                {
                    throw;
                }
                catch (Exception)
                {
                    throw;
                }
            }
            // success stays false only when no module passed the serial filter, because every
            // other outcome either sets it or throws.
            if (!success)
            {
                throw new OmcCmdlineException(UniqueID, "Serial '" + moduleSerial + "' does not fit any available module.", Name, OmcCmdlineErrors.NoMatchingModule);
            }
        }

        /// <summary>
        /// Saves one kind of stored calibration data to file, using the same entry names as
        /// DeleteDataOnDevice, and stops after the first module whose data is saved.
        /// </summary>
        public virtual void LoadDataFromDevice(string entry, string file, string moduleSerial)
        {
            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID, "", Name);
            }

            // The file name is checked before anything else, so even a device profile export fails
            // without one.
            if (String.IsNullOrEmpty(file))
            {
                throw new FileNotFoundException("File name not specified");
            }

            if (String.Compare(entry, "DeviceProfile", true) == 0 ||
                String.Compare(entry, "FactoryConfiguration", true) == 0)
            {
                // The profile is exported only when it holds data; otherwise the caller gets the
                // NoFileOnDevice error.
                if (!NamedByteData.HasData(DeviceProfile))
                {
                    throw new OmcCmdlineException(UniqueID, "Device profile not available on hardware.", Name, OmcCmdlineErrors.NoFileOnDevice);
                }

                DeviceProfile.Save(file);
                return;
            }

            int i = 0;
            bool success = false;
            ISpectralModule module;
            var modulesUsed = new List<ISpectralModule>();
            // The !success condition ends the loop as soon as one module has saved its data.
            while ((module = GetModule(i++)) != null && !success)
            {
                if (modulesUsed.Contains(module))
                {
                    continue;
                }
                modulesUsed.Add(module);
                // Leading zeros are trimmed from both serials before the case-insensitive
                // comparison, so a request for "42" matches a module reporting "0042".
                if (!String.IsNullOrEmpty(moduleSerial) && String.Compare(module.ModuleSerial.TrimLeadingZeros(), moduleSerial.TrimLeadingZeros(), true) != 0)
                {
                    continue;
                }
                try
                {
                    if (String.Compare(entry, "3S", true) == 0)
                    {
                        if (!module.CalibrationParameter.Contains("Calib_ModuleCompensationsGeneral"))
                        {
                            throw new NotSupportedException("Load from device for entry '" + entry + "' not supported");
                        }

                        // A value that is missing or is not a NamedByteData becomes an empty
                        // NamedByteData, so the HasData check below reports it as not available
                        // instead of failing.
                        NamedByteData data = module.CalibrationParameter["Calib_ModuleCompensationsGeneral"].Value as NamedByteData ?? new NamedByteData();
                        if (!NamedByteData.HasData(data))
                        {
                            throw new OmcCmdlineException(UniqueID, "3S compensation not available on hardware.", Name, OmcCmdlineErrors.NoFileOnDevice);
                        }

                        data.Save(file);
                        success = true;
                    }
                    else if (String.Compare(entry, "DirectedStraylight", true) == 0)
                    {
                        if (!module.CalibrationParameter.Contains("Calib_ModuleCompensationsMatrix"))
                        {
                            throw new NotSupportedException("Load from device for entry '" + entry + "' not supported");
                        }

                        NamedByteData data = module.CalibrationParameter["Calib_ModuleCompensationsMatrix"].Value as NamedByteData ?? new NamedByteData();
                        if (!NamedByteData.HasData(data))
                        {
                            throw new OmcCmdlineException(UniqueID, "Directed straylight compensation not available on hardware.", Name, OmcCmdlineErrors.NoFileOnDevice);
                        }

                        data.Save(file);
                        success = true;
                    }
                    else if (String.Compare(entry, "SpectralSensitivity", true) == 0)
                    {
                        if (!module.CalibrationParameter.Contains("Calib_ModuleSpectralSensitivity"))
                        {
                            throw new NotSupportedException("Load from device for entry '" + entry + "' not supported");
                        }

                        NamedByteData data = module.CalibrationParameter["Calib_ModuleSpectralSensitivity"].Value as NamedByteData ?? new NamedByteData();
                        if (!NamedByteData.HasData(data))
                        {
                            throw new OmcCmdlineException(UniqueID, "Spectral sensitivity compensation not available on hardware.", Name, OmcCmdlineErrors.NoFileOnDevice);
                        }

                        data.Save(file);
                        success = true;
                    }
                    else
                    {
                        throw new DataServiceException(UniqueID, "Unknown entry '" + entry + "'", Name);
                    }
                }
                catch (OmcCmdlineException)
                {
                    throw;
                }
                catch (NotSupportedException)
                {
                    throw;
                }
                catch (Exception)
                {
                }
            }
            if (!success)
            {
                throw new OmcCmdlineException(UniqueID, "Serial number '" + moduleSerial + "' does not fit any available module.", Name, OmcCmdlineErrors.NoMatchingModule);
            }
        }

        /// <summary>
        /// Builds the hardware info list for one connection. A Centaurus connection is queried
        /// through the update service and may yield several records; any other connection yields
        /// exactly one record built from the device's own data.
        /// </summary>
        private List<DeviceHardwareInfo> GetDeviceInfoFromHardware(IConnection connection)
        {
            List<DeviceHardwareInfo> result = new List<DeviceHardwareInfo>();
            if (connection is CenSpectrometerInterfaceBase)
            {
                try
                {
                    result = CenUpdateService.GetDeviceInfoFromHardware(connection);
                }
                catch (Exception ex)
                {
                    // When the query throws, result is still the empty list created above, so the
                    // caller gets a single record with HasValidHardwareInfo false and the
                    // exception message in it.
                    DeviceHardwareInfo info = new DeviceHardwareInfo
                    {
                        HasValidHardwareInfo = false,
                        Exception = ex.Message,
                        ProductName = ComposableType ?? "",
                        DeviceSerial = DeviceSerial,
                        DeviceAddress = connection.DeviceAddress,
                        ConnectionType = connection.ConnectionType
                    };
                    result.Add(info);
                }
            }
            else
            {
                // Only the simulation interface gets a revision text; every other non-Centaurus
                // connection gets an empty one.
                string revInfo = connection is SimSpectrometerInterface ? "Simul 01" : String.Empty;
                // The distinct device serials of all spectral measurement units are joined with
                // underscores, e.g. units reporting "A", "B" and "A" give "A_B".
                string serial = String.Join("_", MeasurementUnits.OfType<ISpectralMeasurementUnit>().Select(x => x.DeviceSerial).Distinct());
                DeviceHardwareInfo info = new DeviceHardwareInfo
                {
                    HasValidHardwareInfo = true,
                    SupportsFirmwareUpdate = false,
                    ProductName = ComposableType ?? "",
                    DeviceSerial = serial,
                    DeviceAddress = connection.DeviceAddress,
                    ConnectionType = connection.ConnectionType,
                    HasValidApp = true,
                    ProductRevisionInfo = revInfo
                };
                result.Add(info);
            }

            return result;
        }

        /// <summary>
        /// Gets the hardware information of all connected devices.
        /// </summary>
        public List<DeviceHardwareInfo> GetDeviceInfoFromHardware()
        {
            List<IConnection> deviceConnections = new List<IConnection>();
            // Every IConnection found below the spectral unit is collected, and each one is
            // queried separately.
            GetConnectedChildObjectsOfType<IConnection, IConnection>(SpectralUnit, deviceConnections);

            List<DeviceHardwareInfo> result = new List<DeviceHardwareInfo>();
            foreach (IConnection connection in deviceConnections)
            {
                List<DeviceHardwareInfo> infos = GetDeviceInfoFromHardware(connection);
                // With ListSubComponentsForDeviceInformation set, every record of a connection is
                // returned; otherwise only its first record, and a connection with no records adds
                // nothing.
                if (ListSubComponentsForDeviceInformation)
                {
                    result.AddRange(infos);
                }
                else if (infos.Count > 0)
                {
                    result.Add(infos[0]);
                }
            }

            return result;
        }


        /// <summary>
        /// Hands the choice of the best firmware match for the given infos to the update service,
        /// which also sets the tolerance level that was reached.
        /// </summary>
        public List<DeviceHardwareInfo> GetBestHardwareInfoMatch(string firmwarePath,
            List<DeviceHardwareInfo> updateFromInfos, out ToleranceLevel level, bool force)
        {
            return CenUpdateService.GetBestHardwareInfoMatch(firmwarePath, updateFromInfos, out level, force);
        }

        /// <summary>
        /// Hands the copy of the firmware file or mask to a temporary location to the update
        /// service and returns the path it gives back.
        /// </summary>
        public string CopyFwToTempPath(string firmwarePath, string fwxNameOrFwxmMask)
        {
            return CenUpdateService.CopyFwToTempPath(firmwarePath, fwxNameOrFwxmMask);
        }

        /// <summary>
        /// Requires an initialized device; it returns null when no spectral unit is available.
        /// </summary>
        public ISpectrometerDevice GetDeviceProfileFromHardware()
        {
            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID, "", Name);
            }

            return GetSpectralUnit()?.GetDeviceFromConfigStoredOnHardware();
        }

        /// <summary>
        /// Resetting the compensation configuration is done only by removing the hardware-specific
        /// data.
        /// </summary>
        public virtual void ResetCompensationConfiguration()
        {
            RemoveHardwareSpecificData();
        }

        public virtual void UpdateDeviceSpecificData()
        {
            // The serial is rebuilt only when the spectral unit is initialized, using the same
            // underscore-joined distinct serials as the hardware info record.
            if (SpectralUnit?.IsInitialized == true)
            {
                DeviceSerial = String.Join("_", MeasurementUnits?.OfType<ISpectralMeasurementUnit>()
                    .Select(x => x.DeviceSerial).Distinct());
            }
        }

        /// <summary>
        /// Forces every lamp setting of every operation behaviour of every spectrum source of the
        /// unit to stay on.
        /// </summary>
        protected static void SetLampsOnForAllBehaviours(ISpectralMeasurementUnit mu)
        {
            foreach (ISpectrumSource source in mu.SpectrumSources)
            {
                foreach (var setting in source.OperationBehaviourMapping.LampSettings)
                {
                    setting.ForceAlwaysOn();
                }
            }
        }

        /// <summary>
        /// Copies compensation data from src to dest by pairing measurement units by index; pairing
        /// stops when src runs out of units, and pairs where either unit is not a spectral
        /// measurement unit are skipped.
        /// </summary>
        protected static void CopyCompensationsOnly(SpectrometerDeviceBase src, SpectrometerDeviceBase dest)
        {
            // Is assuming that the amount of measurement units, spectrumsources, spectralmodules and framebases are the same
            for (int i = 0; i < dest.MeasurementUnits.Count; i++)
            {
                if (i >= src.MeasurementUnits.Count)
                {
                    break;
                }
                if (!(dest.MeasurementUnits[i] is ISpectralMeasurementUnit dmu) ||
                    !(src.MeasurementUnits[i] is ISpectralMeasurementUnit smu))
                {
                    continue;
                }
                foreach (SpectralMeasurementChannelType chType in Enum.GetValues(typeof(SpectralMeasurementChannelType)).Cast<SpectralMeasurementChannelType>().Distinct())
                {
                    // Monochromator channels are left out, so their modules never receive
                    // compensations from here.
                    if (chType == SpectralMeasurementChannelType.Monochromator)
                    {
                        continue;
                    }
                    // Modules are collected for each channel type separately, and Distinct removes
                    // modules shared by several spectrum sources of the same type.
                    List<ISpectralModule> destModules =
                        dmu.SpectrumSources.Where(x => x.SpectralType == chType).Select(x => x.Module).Distinct().ToList();
                    List<ISpectralModule> srcModules =
                        smu.SpectrumSources.Where(x => x.SpectralType == chType).Select(x => x.Module).Distinct().ToList();
                    foreach (ISpectralModule destModule in destModules)
                    {
                        ISpectralModule srcModule;
                        // A destination module of unknown range takes the source module only when
                        // the source has exactly one for this channel type; with two or more it is
                        // skipped, because nothing shows which one fits.
                        if (destModule.SpectralRange == SpectralRange.UNKNOWN)
                        {
                            if (srcModules.Count == 1)
                            {
                                srcModule = srcModules[0];
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // A known range first looks for a source module of the same range; if
                            // none exists, a single source module of unknown range is used, and
                            // otherwise the destination module is skipped.
                            srcModule = srcModules.FirstOrDefault(x => x.SpectralRange == destModule.SpectralRange);
                            if (srcModule is null)
                            {
                                if (srcModules.Count == 1 && srcModules[0].SpectralRange == SpectralRange.UNKNOWN)
                                {
                                    srcModule = srcModules[0];
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }
                        CopyCompensationsForModule(srcModule, destModule as SpectralModuleBase);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the source compensations through the check methods of a ModuleCompensationInfo
        /// built from the destination module's serial, wavelengths, ADC maximum and order, and then
        /// copies the data over.
        /// </summary>
        private static void CopyCompensationsForModule(ISpectralModule srcModule,
            SpectralModuleBase destModule)
        {
            ModuleCompensationInfo compInfo = new ModuleCompensationInfo(destModule.ModuleSerial,
                destModule.WavelengthArray,
                destModule.AdcMax,
                destModule.ReversedOrder,
                destModule?.CheckWavelengthOrig,
                destModule?.CheckWavelengthCurrent);
            compInfo.CheckGeneralCompensation(srcModule.CompensationInfoData, false, true);
            compInfo.CheckMatrixCompensation(srcModule.CompensationMatrixData, false);
            // Each of the two compensations is copied as a clone and only when the source holds
            // data, so an empty source never clears what the destination already has.
            if (NamedByteData.HasData(srcModule.CompensationInfoData))
            {
                destModule.CompensationInfoData = srcModule.CompensationInfoData.Clone() as NamedByteData;
            }

            if (NamedByteData.HasData(srcModule.CompensationMatrixData))
            {
                destModule.CompensationMatrixData = srcModule.CompensationMatrixData.Clone() as NamedByteData;
            }
        }

        /// <summary>
        /// Pairs measurement units by index like CopyCompensationsOnly, stops when src runs out,
        /// and hands each pair of spectral measurement unit bases to CopyReferences, with the
        /// destination passed first.
        /// </summary>
        protected static void CopyReferencesOnly(SpectrometerDeviceBase src, SpectrometerDeviceBase dest)
        {
            // Is assuming that the amount of measurement units, spectrumsources, spectralmodules and framebases are the same
            for (int i = 0; i < dest.MeasurementUnits.Count; i++)
            {
                if (i >= src.MeasurementUnits.Count)
                {
                    break;
                }
                if (!(dest.MeasurementUnits[i] is SpectralMeasurementUnitBase dmu))
                {
                    continue;
                }
                if (!(src.MeasurementUnits[i] is SpectralMeasurementUnitBase smu))
                {
                    continue;
                }
                SpectralMeasurementUnitBase.CopyReferences(dmu, smu);
            }
        }

        /// <summary>
        /// Pairs measurement units by index, but the first destination unit that is not a
        /// SpectralMeasurementUnitBase ends the whole copy, while a missing or unusable source unit
        /// only skips that index.
        /// </summary>
        protected static void CopyCertificatesOnly(SpectrometerDeviceBase src, SpectrometerDeviceBase dest)
        {
            // Is assuming that the amount of measurement units, spectrumsources, spectralmodules and framebases are the same
            for (int i = 0; i < dest.MeasurementUnits.Count; i++)
            {
                if (!(dest.MeasurementUnits[i] is SpectralMeasurementUnitBase dmu))
                    return;
                SpectralMeasurementUnitBase smu = i < src.MeasurementUnits.Count ? src.MeasurementUnits[i] as SpectralMeasurementUnitBase : null;
                if (smu is null)
                    continue;
                SpectralMeasurementUnitBase.CopyCertificates(dmu, smu, true);
            }
        }
        /// <summary>
        /// Creates the INI-file and returns the content as string
        /// </summary>
        public string GetDeviceInfo()
        {
            // The report is written to a temporary file, read back as text and then deleted, so
            // the text is exactly what the file-based overload produces.
            string tempFile = FileSystemUtility.GetTempFileName();
            GetDeviceInfo(tempFile);
            string result = CalrefenFile.ReadAllText(tempFile);
            CalrefenFile.Delete(tempFile);
            return result;
        }

        /// <summary>
        /// Creates the INI-file containing all information
        /// </summary>
        public void GetDeviceInfo(string file)
        {
            if (String.IsNullOrEmpty(file))
            {
                throw new ComposableException("File name not specified");
            }
            CalrefenFile.Delete(file);
            // The enabled state, initialized state and three options are saved first so that the
            // finally block can restore them whatever happens.
            bool wasEnabled = IsEnabled;
            bool wasInitialized = IsInitialized;
            bool checkCerts = IgnoreCertificateErrors;
            bool checkProfile = CheckProfileCompatibility;
            bool useIntWavelengths = UseInterpolatedResultWavelengths;
            try
            {
                IsEnabled = true;
                if (!wasInitialized)
                {
                    // Before Init the active profile of the parent profiled device is set to this
                    // device's display name, and the profile and certificate checks are relaxed so
                    // that initialization can go on for the report.
                    ParentComponents.Values.OfType<ProfiledDevice>().FirstOrDefault()?.SetActiveProfile(DisplayName);
                    CheckProfileCompatibility = false;
                    IgnoreCertificateErrors = true;
                    UseInterpolatedResultWavelengths = false;
                    Init();
                }
                IIniFileWrapper ini = new IniFileWrapper(file);

                // general infos
                ini.WriteIniValue("General", "Date", CalrefenDateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                ini.WriteIniValue("General", "Computer", Environment.MachineName);
                ini.WriteIniValue("General", "User", Environment.UserName);
                // The entry assembly can be null, so the calling assembly and then the executing
                // assembly are used in turn to name the program that wrote the report.
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly == null)
                {
                    assembly = Assembly.GetCallingAssembly();
                }
                if (assembly == null)
                {
                    assembly = Assembly.GetExecutingAssembly();
                }
                string location = assembly.Location;
                // The origin is the assembly's file name followed by " V" and its file version.
                string origin = Path.GetFileName(location) + " V" + FileVersionInfo.GetVersionInfo(location).FileVersion;
                ini.WriteIniValue("General", "Origin", origin);

                // The sections are written in this order into the same file; GetModuleInfo also
                // adds the module count to the Device section.
                GetDeviceInfo(ini);
                GetModuleInfo(ini);
                GetLampInfo(ini);
                GetMultiplexerInfo(ini);
                GetDiginInfo(ini);
                GetDigoutInfo(ini);
                GetFrameInterfaceInfo(ini);
            }
            catch (Exception)
            {
                // On failure the device is deinitialized before the exception is passed on, even
                // when it was initialized before the call.
                DeInit();
                throw;
            }
            finally
            {
                // A device that was disabled or not initialized before the call is deinitialized
                // here, so a device that was enabled and initialized stays as it was.
                if (IsInitialized)
                {
                    if (!wasEnabled || !wasInitialized)
                    {
                        DeInit();
                    }
                }
                // The flags are restored after any DeInit, so DeInit still runs with the relaxed
                // options in effect.
                IsEnabled = wasEnabled;
                IgnoreCertificateErrors = checkCerts;
                CheckProfileCompatibility = checkProfile;
                UseInterpolatedResultWavelengths = useIntWavelengths;
            }
        }

        /// <summary>
        /// Returns the first SpectralFrameBase found below the first module of the given
        /// measurement unit, or null when that unit has no module or the module has no frame.
        /// </summary>
        protected SpectralFrameBase GetSupportedSpectrometerFrame(int indexUnit = 0)
        {
            ISpectralModule module = GetModule(0, indexUnit);
            if (module == null)
            {
                return null;
            }
            var frames = new List<SpectralFrameBase>();
            GetConnectedChildObjectsOfType<SpectralFrameBase, SpectralFrameBase>(module, frames);
            return frames.FirstOrDefault();
        }

        public static IConnection GetSupportedConnectionComposable(ISpectrometerDevice dev, string deviceAddress = null)
        {
            // For a profiled device, the sub-devices are filtered by RemoveNonActiveProfiles and
            // the spectral unit of the first one left is searched, with the device's own spectral
            // unit as the fallback.
            ISpectralMeasurementUnit unit = (dev as SpectrometerDeviceBase).SpectralUnit;
            object composable = unit;
            if (dev is ProfiledDevice prof)
            {
                var spectro = prof.Devices.OfType<SpectrometerDeviceBase>().Select(x => x as ISpectrometerDevice).ToList();
                RemoveNonActiveProfiles(spectro);
                SpectrometerDeviceBase actualActiveSubDevice = spectro.FirstOrDefault() as SpectrometerDeviceBase;
                composable = actualActiveSubDevice?.SpectralUnit ?? unit;
            }
            List<IConnection> connectionList = new List<IConnection>();
            GetConnectedChildObjectsOfType<IConnection, IConnection>(composable, connectionList);
            // Without an address the first connection found is returned; with one, the first whose
            // address matches it case-insensitively, or null.
            if (String.IsNullOrEmpty(deviceAddress))
            {
                return connectionList.FirstOrDefault();
            }
            return connectionList.FirstOrDefault(x => String.Compare(x.DeviceAddress, deviceAddress, StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        public IConnection GetSupportedConnectionComposable(string deviceAddress = null)
        {
            return GetSupportedConnectionComposable(this, deviceAddress);
        }

        /// <summary>
        /// Picks the spectral unit the same way as GetSupportedConnectionComposable but returns
        /// every connection below it instead of one.
        /// </summary>
        protected override IList<IConnection> GetConnectionsForAvailabilityCheck()
        {
            object composable = SpectralUnit;
            if (this is ProfiledDevice prof)
            {
                var spectro = prof.Devices.OfType<SpectrometerDeviceBase>().Select(x => x as ISpectrometerDevice).ToList();
                RemoveNonActiveProfiles(spectro);
                SpectrometerDeviceBase actualActiveSubDevice = spectro.FirstOrDefault() as SpectrometerDeviceBase;
                composable = actualActiveSubDevice?.SpectralUnit ?? SpectralUnit;
            }

            List<IConnection> connectionList = new List<IConnection>();
            GetConnectedChildObjectsOfType<IConnection, IConnection>(composable, connectionList);
            return connectionList;
        }

        /// <summary>
        /// Uses the sub-devices of the first parent profiled device when there is one; otherwise it
        /// uses the measurement units of this device.
        /// </summary>
        public List<IComposable> IntersectionOfChildComposables()
        {
            return IntersectionOfChildComposables(ParentComponents.Values.OfType<ProfiledDevice>().FirstOrDefault()?.Devices.Cast<IComposable>().ToList()
                                                  ?? (MeasurementUnits?.Cast<IComposable>().ToList()));
        }

        /// <summary>
        /// Returns the composables that appear in the AllComposables list of every member, in the
        /// order of the first member's list, e.g. lists {A,B,C} and {C,A} give {A,C}. A null or
        /// empty input gives an empty list, and a single member gives all of its composables.
        /// </summary>
        public static List<IComposable> IntersectionOfChildComposables(List<IComposable> coll)
        {
            List<IComposable> result = new List<IComposable>();
            if (coll != null && coll.Any())
            {
                IEnumerable<IComposable>[] collOfLists = new IEnumerable<IComposable>[coll.Count];
                for (int i = 0; i < collOfLists.Length; i++)
                {
                    collOfLists[i] = coll[i].AllComposables();
                }
                foreach (var child1 in collOfLists[0])
                {
                    bool found = true;
                    for (int j = 1; j < collOfLists.Length; j++)
                    {
                        if (!collOfLists[j].Contains(child1))
                        {
                            found = false;
                            break;
                        }
                    }
                    if (found)
                    {
                        result.Add(child1);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes one section per distinct module and then the module count into the Device
        /// section.
        /// </summary>
        private void GetModuleInfo(IIniFileWrapper ini)
        {
            int i = 0;
            ISpectralModule module;
            var modulesUsed = new List<ISpectralModule>();
            while ((module = GetModule(i++)) != null)
            {
                if (modulesUsed.Contains(module))
                {
                    continue;
                }
                modulesUsed.Add(module);
                // The section number is the GetModule index of the module, not a running count, so
                // if indices 0 and 1 return the same module and index 2 another one, the sections
                // are Module_0 and Module_2 while Modules is 2.
                string section = string.Format("Module_{0}", i - 1);
                ini.WriteIniValue(section, "Serial", module.ModuleSerial );
                // Numbers are written with the invariant culture so the report reads the same
                // whatever the machine's locale is.
                ini.WriteIniValue(section, "ADCmin", module.AdcMin.ToString(CultureInfo.InvariantCulture));
                ini.WriteIniValue(section, "ADCmax", module.AdcMax.ToString(CultureInfo.InvariantCulture));
                ini.WriteIniValue(section, "Min-integ", module.IntegrationTimeMsWithRange.Min.ToString(CultureInfo.InvariantCulture));
                ini.WriteIniValue(section, "Max-integ", module.IntegrationTimeMsWithRange.Max.ToString(CultureInfo.InvariantCulture));
                ini.WriteIniValue(section, "Line-length", module.WavelengthArray.Length.ToString());
                // After the common values, each module adds its own hardware details to the same
                // section.
                module.WriteHardwareInfoToIni(ini, section);
            }
            ini.WriteIniValue("Device", "Modules", modulesUsed.Count.ToString());
        }
    }
}
