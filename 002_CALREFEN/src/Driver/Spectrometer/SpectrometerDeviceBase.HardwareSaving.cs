/*
 * Writes spectrometer configuration and calibration data to the device hardware. The entries
 * "DeviceProfile" and "FactoryConfiguration" serialize a whole device into DeviceProfile and then
 * call SaveDeviceProfileToHardware. The device is either this live instance or a single matching
 * template from an OSCX file. In both cases PrepareDeviceForHardwareSaving strips per-instance
 * data first, and CheckWaveTraceOrigValue reconciles the original wave-trace check wavelength with
 * the profile already on the hardware. The other entries try the device's modules in turn and
 * write one calibration parameter through SetParameter. PrepareFactoryDevice applies the same
 * template checks and rewrites the OSCX file; IsConsistent checks parent and child links in a
 * composable tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Composables.Data;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Math.Compensation;

using CALREFEN.Extensions;

using CALREFEN.Babel;


namespace CALREFEN.Driver.Spectrometer
{

    public abstract partial class SpectrometerDeviceBase : DeviceBase, ISpectrometerDevice, IRemoveHardwareSpecificData
    {
        #region own methods

        /// <summary>
        /// Serializes only this device: its parent map is swapped for a temporary Equipment
        /// wrapper, that wrapper's store is saved into a memory stream, and the bytes are returned
        /// under the device name.
        /// </summary>
        public virtual NamedByteData StoreDeviceConfigurationToNamedByteData(NamedByteData fallbackConfig) {
            // The parent map is copied before it is cleared, so the finally block can rebuild it
            // even when CreateStore or Save throws.
            var oldParents = new Dictionary<Guid, IComposable>(ParentComponents);
            try {
                // With the map emptied, the real parents are absent while the temporary Equipment
                // is linked and stored.
                ParentComponents.Clear();
                //
                // Attention: we simply change links to parent components instead of calling AddLink which may
                // access resources on specialized devices.
                //
                IComposable parent = new Equipment();
                parent.AddLink(this, false);
                parent.Name = this.Name;
                var store = parent.CreateStore();
                // A null store is turned into an exception; the finally block still restores the
                // parents.
                if (store == null) {
                    throw new ComposableException("Error creating store for device");
                }
                MemoryStream stream = new MemoryStream();
                store.Save(stream);
                return new NamedByteData(Name, stream, false);
            }
            finally {
                // Whatever links the temporary Equipment added are dropped first, so the device
                // ends with exactly the parents it had on entry.
                ParentComponents.Clear();
                oldParents?.ForEach(x => ParentComponents.Add(x.Key, x.Value));
            }
        }

        /// <summary>
        /// Strips from the device everything not allowed in a hardware profile. That covers the
        /// device profile, the certificate, correction, history and wave-trace settings of every
        /// connected measurement unit, and the compensation, sensitivity and wavelength data of
        /// every connected module. The clearing happens in every case; forceException only decides
        /// whether data found before clearing is then reported as an error.
        /// </summary>
        public static void PrepareDeviceForHardwareSaving(ISpectrometerDevice dev, bool forceException) {
            // retrieve information which will be written to hardware
            var hasNotEmptyInfo = false;
            // Set when a measurement unit has an explicit DetectWaveTrace value on a device that
            // supports wave trace; the exception text below calls this "not set to automatic".
            var ignoredWaveTraceSetting = false;
            var profiledDev = dev as SpectrometerDeviceBase;
            if (profiledDev != null) {
                // A null profile gives null through ?. and !, and ?? then turns it into false, so
                // only a present, non-empty profile counts as data.
                if (!profiledDev.DeviceProfile?.IsEmpty ?? false) {
                    hasNotEmptyInfo = true;
                }
                profiledDev.DeviceProfile = null;
            }
            var smus = new List<SpectralMeasurementUnitBase>();
            ComposableBase.GetConnectedChildObjectsOfType<SpectralMeasurementUnitBase, SpectralMeasurementUnitBase>(dev, smus);
            foreach (var smu in smus) {
                // With the ?? true fallback a null field counts as empty, so only present,
                // non-empty certificate data marks the device as carrying data.
                if (!(smu.MaximumCertificateDataOnDevice?.IsEmpty ?? true)) {
                    hasNotEmptyInfo = true;
                }
                smu.MaximumCertificateDataOnDevice = null;
                if (!(smu.MinimumCertificateDataOnDevice?.IsEmpty ?? true)) {
                    hasNotEmptyInfo = true;
                }
                smu.MinimumCertificateDataOnDevice = null;
                if (!(smu.RfbCertificateDataOnDevice?.IsEmpty ?? true)) {
                    hasNotEmptyInfo = true;
                }
                smu.RfbCertificateDataOnDevice = null;
                if (!(smu.AdditionalCorrectionDataROnDevice?.IsEmpty ?? true)) {
                    hasNotEmptyInfo = true;
                }
                smu.AdditionalCorrectionDataROnDevice = null;
                if (!(smu.AdditionalCorrectionDataTOnDevice?.IsEmpty ?? true)) {
                    hasNotEmptyInfo = true;
                }
                smu.AdditionalCorrectionDataTOnDevice = null;
                // History counts only when it holds at least one measurement; it is replaced by an
                // empty history object, not by null.
                if ((smu.SampleMeasurementHistory?.Measurements.Length ?? 0) > 0) {
                    hasNotEmptyInfo = true;
                }
                smu.SampleMeasurementHistory = new SampleMeasurementHistoryData();
                if (smu.DetectWaveTrace.HasValue && profiledDev.SupportsWaveTrace) {
                    ignoredWaveTraceSetting = true;
                }

                // Cleared after the check above, so any explicit wave-trace choice is gone from
                // the stripped device.
                smu.DetectWaveTrace = null;
            }

            var modules = new List<SpectralModuleBase>();
            ComposableBase.GetConnectedChildObjectsOfType<SpectralModuleBase, SpectralModuleBase>(dev, modules);
            foreach (var module in modules) {
                // Module fields are reset to new empty NamedByteData objects rather than null,
                // using the same null-as-empty test before each reset.
                if (!(module.CompensationInfoData?.IsEmpty ?? true)) {
                    hasNotEmptyInfo = true;
                }
                module.CompensationInfoData = new NamedByteData();

                if (!(module.CompensationInfoDataOnDevice?.IsEmpty ?? true)) {
                    hasNotEmptyInfo = true;
                }
                module.CompensationInfoDataOnDevice = new NamedByteData();

                if (!(module.CompensationMatrixData?.IsEmpty ?? true)) {
                    hasNotEmptyInfo = true;
                }
                module.CompensationMatrixData = new NamedByteData();

                if (!(module.CompensationMatrixOnDevice?.IsEmpty ?? true)) {
                    hasNotEmptyInfo = true;
                }
                module.CompensationMatrixOnDevice = new NamedByteData();

                if (!(module.SpectralSensitivityInfoData?.IsEmpty ?? true)) {
                    hasNotEmptyInfo = true;
                }
                module.SpectralSensitivityInfoData = new NamedByteData();

                if (!(module.SpectralSensitivityInfoOnDevice?.IsEmpty ?? true)) {
                    hasNotEmptyInfo = true;
                }
                module.SpectralSensitivityInfoOnDevice = new NamedByteData();

                if (module.WavelengthArray.Length != 0) {
                    hasNotEmptyInfo = true;
                }
                // These module arrays can be rebuilt afterwards by
                // RestoreModuleSettingsAfterHardwareSaving when the live device itself was
                // stripped.
                module.WavelengthArray = new double[0];
            }

            // The checks run only after all clearing, so the device is stripped even when an
            // exception follows; leftover data is reported ahead of the wave-trace setting.
            if (forceException) {
                if (hasNotEmptyInfo) {
                    throw new ComposableException("Unnecessary information will not be allowed for storage on device. Please use prepare factory function before.");
                }
                if (ignoredWaveTraceSetting) {
                    throw new ComposableException("WaveTrace detection not set to automatic. Please use prepare factory function before.");
                }
            }
        }

        /// <summary>
        /// Rebuilds module hardware arrays from parameters for each connected module. Only modules
        /// are touched; measurement unit data and the DeviceProfile cleared by
        /// PrepareDeviceForHardwareSaving are not restored here.
        /// </summary>
        public static void RestoreModuleSettingsAfterHardwareSaving(ISpectrometerDevice dev) {
            // restore settings of modules removed before saving configuration to hardware
            var modules = new List<SpectralModuleBase>();
            ComposableBase.GetConnectedChildObjectsOfType<SpectralModuleBase, SpectralModuleBase>(dev, modules);
            foreach (var module in modules) {
                module.SetHardwareArraysFromParameter();
            }
        }

        #endregion

        /// <summary>
        /// By definition device containing multi-use measurement unit should have same child
        /// component labeled as independent. This is used for wave trace detection and should
        /// be cared by the developer of spectrometer devices. This method returns whether
        /// this requirement is fulfilled.
        /// </summary>
        /// <param name="comp">Component to be checked. Method goes down to check each child component</param>
        /// <param name="prefix">not used</param>
        /// <param name="checkEquipment">we do not check multiple Equipment components when restoring configuration from device or file</param>
        /// <returns>State if all checks passed for the check component.</returns>
        public static bool IsConsistent(IComposable comp, string prefix, bool checkEquipment = true) {
            // A null component counts as consistent, which also ends the recursion on null
            // children.
            if (comp == null) {
                return true;
            }

            bool result = true;

            // Only the top-level call can run this check, because the recursive calls pass false.
            // It fails when the component's ancestors include more than one distinct Equipment.
            if (checkEquipment && comp.FindParentComponentsOfTypeRecursive<IEquipment>().Distinct().ToList().Count>1) {
                result = false;
            }


            // The child list is snapshotted with ToList. Failures do not exit early, so every
            // child subtree is still visited.
            foreach (var child in comp.GetChildComponents().ToList()) {
                // Each child must list comp among its parents by UniqueID; a one-way link marks
                // the tree inconsistent.
                if (!child.ParentComponents.ContainsKey(comp.UniqueID)) {
                    // error
                    result = false;
                }
                if (!IsConsistent(child, prefix, false)) {
                    // deep down (in child components) we found an error
                    result = false;
                }
            }
            // check spectral measurement unit
            if (comp is ISpectrometerDevice ||
                comp is ISpectralMeasurementUnit ||
                comp is ISpectrumSource) {
                // Example: three parents with kinds A, B and B give two distinct kinds, which is
                // not equal to 3, so the component is inconsistent.
                int numParents = comp.ParentComponents.Count;
                if (numParents > 1) {
                    // if component has moren than one parent, because component has independent
                    // flags and dependent from them --> all parents must be independent
                    if(comp.ParentComponents.Select(x => x.Value.ComposableKind).Distinct().Count() != numParents) {
                        result = false;
                    }
                }
            } 

            return result;

        }

        #region method implementation

        /// <summary>
        /// Requires an initialized device and compares entry names case-insensitively. An empty or
        /// null file means each target's own data is written; otherwise the file supplies the data.
        /// </summary>
        public virtual void SaveDataToDevice(string entry, string file) {
            if (!IsInitialized) {
                throw new NotInitializedException(UniqueID, "", Name);
            }

            var emptyFile = string.IsNullOrEmpty(file);

            // The profile path keeps the old DeviceProfile and wave-trace setting. The profile is
            // put back on any failure, and the setting is put back in every case.
            if (string.Compare(entry, "DeviceProfile", true) == 0 ||
                string.Compare(entry, "FactoryConfiguration", true) == 0) {
                var oldData = DeviceProfile;
                var smu = SpectralUnit as SpectralMeasurementUnitBase;
                var oldWaveTraceDetection = smu.DetectWaveTrace;
                smu.DetectWaveTrace = smu.SupportsWaveTrace;
                try {
                    if (!emptyFile) {
                        // Only devices whose runtime type exactly equals this device's type are
                        // accepted as templates, and exactly one must be found. The root element
                        // returned in the out value must be equipment or a spectrometer device.
                        var devices = SpectralMeasurementUnitExtensions.GetDevicesFromOscx(file, out var unused, true).OfType<SpectrometerDeviceBase>().Where(x => x.GetType() == this.GetType()).ToList();
                        if (devices.Count == 0) {
                            throw new ComposableException("No compatible device template found".Localize());
                        }
                        if (devices.Count > 1) {
                            throw new ComposableException("More than one compatible device templates found".Localize());
                        }

                        if (!(unused is IEquipment) && !(unused is ISpectrometerDevice)) {
                            throw new ComposableException("Only equipment or spectrometer device will be accepted as root element in configuration".Localize());
                        }
                        var newDevice = devices.First();
                        // The template is stripped with forceException true, so a template still
                        // holding per-instance data or an explicit wave-trace setting is rejected.
                        // Note that the raw file bytes, not the stripped object, become
                        // DeviceProfile.
                        CheckWaveTraceOrigValue(oldData, newDevice, true, this);
                        PrepareDeviceForHardwareSaving(newDevice, true);
                        CheckModuleData(newDevice);
                        DeviceProfile = NamedByteData.Load(file);
                  }
                    else {
                        // Without a file, the live device is stripped, serialized and then has its
                        // module arrays rebuilt. References are saved before stripping.
                        var newDevice = this;
                        SpectralUnit.SaveReferences();
                        CheckWaveTraceOrigValue(oldData, newDevice, true, this);
                        PrepareDeviceForHardwareSaving(newDevice, false);
                        DeviceProfile = StoreDeviceConfigurationToNamedByteData(oldData);
                        RestoreModuleSettingsAfterHardwareSaving(newDevice);
                    }
                    // Writes whichever DeviceProfile was produced; the return skips the module
                    // path below.
                    SaveDeviceProfileToHardware();
                    return;
                }
                catch {
                    DeviceProfile = oldData;
                    throw;
                }
                finally {
                    smu.DetectWaveTrace = oldWaveTraceDetection;
                }
            }
            // The file is loaded once and shared by all module attempts; with no file it stays
            // null and each module's own data is used instead.
            var compensationData = emptyFile ? null : NamedByteData.Load(file);
            var moduleIdx = 0;
            var successful = false;
            ISpectralModule module;
            var listOfModules = new List<ISpectralModule>();
            string reason = string.Empty;
            // GetModule is called before successful is tested, and the loop ends at the first null
            // module. Example: modules A, B, C where A fails with a general exception and B
            // succeeds; the loop stops before C.
            while ((module = GetModule(moduleIdx++)) != null && !successful) {
                // uses all of the devices modules (not all of them will work for all messages)
                if (listOfModules.Contains(module)) {
                    // do not try same module twice
                    continue;
                }
                listOfModules.Add(module);
                var sbmodule = module as SpectralModuleBase;
                // Collects the module's serial, wavelengths, ADC maximum, order and check
                // wavelengths. The Save methods use this to validate file data against the module.
                var compensationInfo = new ModuleCompensationInfo(module.ModuleSerial, module.WavelengthArray, module.AdcMax, module.ReversedOrder, sbmodule?.CheckWavelengthOrig, sbmodule?.CheckWavelengthCurrent);
                try {
                    if (string.Compare(entry, "3S", true) == 0) {
                        Save3SToDevice(module, emptyFile, compensationData, compensationInfo);
                    }
                    else if (string.Compare(entry, "DirectedStraylight", true) == 0) {
                        SaveDirectedStraylightToDevice(module, emptyFile, compensationData, compensationInfo);
                    }
                    else if (string.Compare(entry, "SpectralSensitivity", true) == 0) {
                        SaveSpectralSensitivityToDevice(module, emptyFile, compensationData, compensationInfo);
                    }
                    else {
                        throw new DataServiceException(UniqueID, $"Unknown entry '{entry}'", Name);
                    }
                    // With no file, successful stays false, so every distinct module is written
                    // from its own data instead of stopping after the first.
                    successful = !emptyFile;
                }
                catch (NotSupportedException ex) {
                    reason = ex.Message;
                    throw;
                }
                catch (OmcCmdlineException ex) {
                    reason = ex.Message;
                    throw;
                }
                catch (Exception ex) {
                    reason = ex.Message;
                    continue;
                }
            }
            // Without a file the call counts as successful even if every module raised a general
            // exception.
            if (emptyFile) {
                successful = true;
            }
            if (!successful) {
                // Only the last recorded reason is appended. Example: "File 'a.bin' does not fit
                // any available module: <last message>."
                if (!string.IsNullOrWhiteSpace(reason)) {
                    reason = ": " + reason;
                }
                throw new OmcCmdlineException(UniqueID, $"File '{file}' does not fit any available module{reason}.", Name, OmcCmdlineErrors.NoMatchingModule);
            }
        }

        /// <summary>
        /// Loads the single OSCX template of this device's exact type, checks it against the
        /// hardware profile without forcing exceptions, and strips it. The OSCX file is then
        /// overwritten with a new Equipment holding only the cleaned device.
        /// </summary>
        public virtual void PrepareFactoryDevice(string oscxFile) {
            if (!IsInitialized) {
                throw new NotInitializedException(UniqueID, "", Name);
            }

            var oldData = DeviceProfile;

            try {
                var equipment = SpectralMeasurementUnitExtensions.GetDevicesFromOscx(oscxFile, out var root, false).OfType<SpectrometerDeviceBase>().Where(x => x.GetType() == this.GetType()).ToList();
                if (equipment.Count == 0) {
                    throw new ComposableException("No compatible device template found".Localize());
                }
                if (equipment.Count > 1) {
                    throw new ComposableException("More than one compatible device templates found".Localize());
                }

                var newDevice = equipment.First();
                CheckWaveTraceOrigValue(oldData, newDevice, false, this);
                PrepareDeviceForHardwareSaving(newDevice, false);
                CheckModuleData(newDevice);
                IComposable parent = new Equipment();
                // When the file's root was equipment, its ID and name are carried over so the
                // rewritten file keeps the same root identity.
                if (root is IEquipment) {
                    parent.UniqueID = root.UniqueID;
                    parent.Name = root.Name;
                }
                else {
                    parent.Name = newDevice.Name;
                }
                parent.AddLink(newDevice, false);
                var store = parent.CreateStore();
                if (store == null)
                {
                    throw new ComposableException("Error creating store for device");
                }
                store.Save(oscxFile);
            }
            catch {
                DeviceProfile = oldData;
                throw;
            }
            finally {
            }
        }

        /// <summary>
        /// Decodes the profile currently on the hardware and rejects it if its device type differs
        /// from the new one. Devices without wave-trace support need nothing more. Otherwise the
        /// work goes to the device-level overload, once per active profile for multi-profile
        /// devices.
        /// </summary>
        private static void CheckWaveTraceOrigValue(NamedByteData oldDeviceProfileStoredOnHardware, ISpectrometerDevice devNew, bool forceException, ISpectrometerDevice devCurrent) {
            if (devNew == null) {
                return;
            }
            var currentDeviceOnDevice = SpectralMeasurementUnitExtensions.GetDeviceFromDeviceProfile(oldDeviceProfileStoredOnHardware, null, out var deviceComplete);
            if (currentDeviceOnDevice != null && currentDeviceOnDevice.GetType() != devNew.GetType()) {
                throw new ComposableException("Hardware already contains device profile of other type. Please delete it or check current configuration.".Localize());
            }
            if (!(devNew as SpectrometerDeviceBase).SupportsWaveTrace) {
                return;
            }

            // More than one active profile triggers per-profile handling; zero or one profile goes
            // straight to the device-level check below.
            if ((devNew.ActiveProfileList?.Length ?? 0) > 1) {
                // device containing multiple profiles
                ProfiledDevice currentDeviceOnMultiProfileDevice = currentDeviceOnDevice as ProfiledDevice;
                ProfiledDevice devNewAsMultiProfileDevice = devNew as ProfiledDevice;
                ProfiledDevice devCurrentAsMultiProfileDevice = devCurrent as ProfiledDevice;
                foreach (var profile in devNewAsMultiProfileDevice?.ActiveProfileList) {
                    try {
                        // Sub-devices are matched by DisplayName equal to the profile name in the
                        // hardware, new and current devices; a missing one is passed as null.
                        var subDeviceCurrentOnDevice = currentDeviceOnMultiProfileDevice?.Devices?.OfType<SpectrometerDeviceBase>()?.FirstOrDefault(d => d.DisplayName == profile);
                        var subDeviceNew = devNewAsMultiProfileDevice?.Devices?.OfType<SpectrometerDeviceBase>()?.FirstOrDefault(d => d.DisplayName == profile);
                        var subDeviceCurrent = devCurrentAsMultiProfileDevice?.Devices?.OfType<SpectrometerDeviceBase>()?.FirstOrDefault(d => d.DisplayName == profile);
                        // The first argument is a device rather than NamedByteData, so this
                        // resolves to the device-level overload, not a recursion into this method.
                        CheckWaveTraceOrigValue(subDeviceCurrentOnDevice, subDeviceNew, forceException, subDeviceCurrent);
                    }
                    catch (Exception ex) {
                        // Any failure is rethrown as DataServiceException with the profile name
                        // appended, so the caller can see which sub-device failed.
                        throw new DataServiceException(ex.Message + " for profile "+profile.Localize());
                    }
                }
                return;
            }

            CheckWaveTraceOrigValue(currentDeviceOnDevice, devNew, forceException, devCurrent);
        }

        /// <summary>
        /// Works on the first measurement unit of each device and on the module behind its NIR
        /// background source. Its outcome is the CheckWavelengthOrig value written into the new
        /// device's module.
        /// </summary>
        private static void CheckWaveTraceOrigValue(ISpectrometerDevice oldDev, ISpectrometerDevice newDev, bool forceException, ISpectrometerDevice currentDev) {
            // this routine is called to let the data from hardware and from OSCX know about the origial wave trace value.
            // it requires the information about new original check wavelength value (checkWavelengthOrigNew or if null the old one still saved on hardware)
            // and the value of old original CWl (checkWavelengthOrigOld or if null checkWavelengthCurrent)
            // if old original value on hardware is not set, take accepted values to store on hardware
            // if hardware compensation and oscx compensation are set with differing wavelengths:
            //     throw exception when forceException is set, otherwise delete old oscx compensation (ignore)

            var smuOld = oldDev?.MeasurementUnits.FirstOrDefault() as SpectralMeasurementUnitBase;
            var srcRefOld = smuOld?.SpectrumSources.FirstOrDefault(x => x.SpectralType == SpectralMeasurementChannelType.Background && x.SpectralRange == SpectralRange.NIR);

            var smuNew = newDev?.MeasurementUnits.FirstOrDefault() as SpectralMeasurementUnitBase;
            var srcRefNew = smuNew?.SpectrumSources.FirstOrDefault(x => x.SpectralType == SpectralMeasurementChannelType.Background && x.SpectralRange == SpectralRange.NIR);

            // A new device without a NIR background source has no reference to reconcile, so
            // nothing is changed.
            if (srcRefNew == null) {
                // for example: no NIR
                return;
            }


            var currentDevice = currentDev as SpectrometerDeviceBase;
            var curIsInit = currentDevice?.GetSupportedConnectionComposable() as IIsInitialized;
            var smuCurrent = currentDev?.MeasurementUnits.FirstOrDefault() as SpectralMeasurementUnitBase;
            var srcRefCurrent = smuCurrent?.SpectrumSources.FirstOrDefault(x => x.SpectralType == SpectralMeasurementChannelType.Background && x.SpectralRange == SpectralRange.NIR);

            var modRefNewAsBase = srcRefNew?.Module as SpectralModuleBase;

            var modRefOldAsBase = srcRefOld?.Module as SpectralModuleBase;


            // When the hardware module has no original value, one is derived from the saved
            // references of the current and hardware sources. It is kept only if the peak is valid
            // and lies within the new module's tolerance.
            if (modRefOldAsBase != null && modRefOldAsBase.CheckWavelengthOrig == null) {
                if (WaveTrace.CalcH2oPeakPosFromSavedReferences(srcRefCurrent, srcRefOld, ReferenceBufferIndex.MaxRefInt, out var calcWaveTrace, out var maxPos, out var maxVal)) {
                    if (WaveTrace.IsCheckWavelengthValid(maxPos, maxVal, out var checkWavelengthOrigCalced)) {
                        if (WaveTrace.IsOriginalCheckWavelengthOk(calcWaveTrace,modRefNewAsBase.CheckWavelengthToleranceOrig)) {
                            modRefOldAsBase.CheckWavelengthOrig = calcWaveTrace;
                        }
                    }
                }
            }
             

            // Incompatible wavelength arrays between the current and hardware references make the
            // hardware value unusable. It is cleared, including any value just derived above,
            // unless forceException turns this into an error.
            if (modRefOldAsBase != null && srcRefCurrent != null && !SpectralMeasurementUnitBase.CheckCompatibleWavelengths(srcRefCurrent, srcRefOld, ReferenceBufferIndex.MaxRefInt)) {
                // check compatibility of old and current wavelengths array
                if (forceException) {
                    throw new DataServiceException($"Wavelength values for internal reference stored on hardware does not match current one.");
                }
                // different wavelengths, try calculation original ch value
                modRefOldAsBase.CheckWavelengthOrig = null;
            }

            // Order of precedence: the hardware original value, then the new original value, then
            // the new current value. Example: hardware 10.0 and new 10.3 differ by more than 1E-3,
            // so forceException throws; without it, 10.0 is used.
            double? checkWavelengthOrigNew = modRefNewAsBase.CheckWavelengthOrig ?? modRefNewAsBase.CheckWavelengthCurrent;
            if (modRefOldAsBase != null && modRefOldAsBase.CheckWavelengthOrig != null) {
                // module on hardware has already an original check wavelength value
                if (forceException) {
                    if (modRefNewAsBase.CheckWavelengthOrig != null && System.Math.Abs(modRefNewAsBase.CheckWavelengthOrig.Value - modRefOldAsBase.CheckWavelengthOrig.Value) > 1E-3) {
                        // oscx and onhardware have differrent original cwl value
                        throw new DataServiceException($"New original wave trace value {modRefNewAsBase.CheckWavelengthOrig.Value:F2} differs from value stored on hardware {modRefOldAsBase.CheckWavelengthOrig.Value:F2}");
                    }
                }
                checkWavelengthOrigNew = modRefOldAsBase.CheckWavelengthOrig;
            }




            // An out-of-tolerance or missing value is an error only with forceException; otherwise
            // it is still written below.
            if (!WaveTrace.IsOriginalCheckWavelengthOk(checkWavelengthOrigNew, modRefNewAsBase.CheckWavelengthToleranceOrig)) {
                // no valid wave trace origianl value in range
                if (forceException) {
                    throw new DataServiceException(checkWavelengthOrigNew == null ? $"No valid original value for WaveTrace available" : $"No valid original value for WaveTrace available ({checkWavelengthOrigNew.Value:F2} is not in range {WaveTrace.CheckWavelengthNominal:F2} +- {modRefNewAsBase.CheckWavelengthToleranceOrig ?? 0:F2})");
                }
            }

            // Always assigned, even when null or outside tolerance, so the new template carries
            // the chosen value.
            modRefNewAsBase.CheckWavelengthOrig = checkWavelengthOrigNew;
        }

        /// <summary>
        /// Writes the directed straylight matrix into the module's calibration parameters. A module
        /// lacking that parameter raises NotSupportedException, which ends the module loop in
        /// SaveDataToDevice.
        /// </summary>
        protected static void SaveDirectedStraylightToDevice(ISpectralModule destModule, bool useThisAsSource, NamedByteData compensationData, ModuleCompensationInfo compensationInfo) {
            if (!destModule.CalibrationParameter.Contains("Calib_ModuleCompensationsMatrix")) {
                throw new NotSupportedException("Save to device for entry 'DirectedStraylight' not supported");
            }
            if (useThisAsSource) {
                // The module's own matrix must hold data. A missing one raises
                // ComposableException, which the module loop records before trying the next
                // module.
                if (!NamedByteData.HasData(destModule.CompensationMatrixData)) {
                    throw new ComposableException("No usable information available on module " + destModule.Name);
                }
                destModule.CalibrationParameter["Calib_ModuleCompensationsMatrix"].Value = destModule.CompensationMatrixData;
            }
            else {
                // File data is validated against the module first. A validation exception other
                // than the two rethrown types counts in SaveDataToDevice as "does not fit", and
                // the next module is tried.
                compensationInfo.CheckMatrixCompensation(compensationData);
                destModule.CalibrationParameter["Calib_ModuleCompensationsMatrix"].Value = compensationData;
            }
            // The whole calibration parameter set is applied. A failure becomes
            // OmcCmdlineException with the Storage code, which the module loop rethrows instead of
            // trying another module.
            try {
                (destModule as CALREFEN.Common.IParameterizable).SetParameter(destModule.CalibrationParameter);
            }
            catch (Exception ex) {
                throw new OmcCmdlineException(ex.Message, OmcCmdlineErrors.Storage);
            }
        }

        /// <summary>
        /// Same pattern as the straylight write, for the general compensation parameter. Here the
        /// module's own CompensationInfoData is written without validation, while file data is
        /// checked by CheckGeneralCompensation.
        /// </summary>
        protected static void Save3SToDevice(ISpectralModule destModule, bool useThisAsSource, NamedByteData compensationData, ModuleCompensationInfo compensationInfo) {
            if (!destModule.CalibrationParameter.Contains("Calib_ModuleCompensationsGeneral")) {
                throw new NotSupportedException("Save to device for entry '3S' not supported");
            }
            if (useThisAsSource) {
                if (!NamedByteData.HasData(destModule.CompensationInfoData)) {
                    throw new ComposableException("No usable information available on module " + destModule.Name);
                }
                destModule.CalibrationParameter["Calib_ModuleCompensationsGeneral"].Value = destModule.CompensationInfoData;
            }
            else {
                compensationInfo.CheckGeneralCompensation(compensationData, false, false);
                destModule.CalibrationParameter["Calib_ModuleCompensationsGeneral"].Value = compensationData;
            }
            // Storage failures are wrapped with the Storage code, so SaveDataToDevice aborts
            // rather than moving to the next module.
            try {
                (destModule as CALREFEN.Common.IParameterizable).SetParameter(destModule.CalibrationParameter);
            }
            catch (Exception ex) {
                throw new OmcCmdlineException(ex.Message, OmcCmdlineErrors.Storage);
            }
        }

        /// <summary>
        /// Same pattern for spectral sensitivity, except that the module's own data is validated
        /// against the module as well, not only file data.
        /// </summary>
        protected static void SaveSpectralSensitivityToDevice(ISpectralModule destModule, bool useThisAsSource, NamedByteData compensationData, ModuleCompensationInfo compensationInfo) {
            if (!destModule.CalibrationParameter.Contains("Calib_ModuleSpectralSensitivity")) {
                throw new NotSupportedException("Save to device for entry 'SpectralSensitivity' not supported");
            }
            if (useThisAsSource) {
                if (!NamedByteData.HasData(destModule.SpectralSensitivityInfoData)) {
                    throw new ComposableException("No usable information available on module " + destModule.Name);
                }
                compensationInfo.CheckSpectralSensitivityCompensation(destModule.SpectralSensitivityInfoData);
                destModule.CalibrationParameter["Calib_ModuleSpectralSensitivity"].Value = destModule.SpectralSensitivityInfoData;
            }
            else {
                compensationInfo.CheckSpectralSensitivityCompensation(compensationData);
                destModule.CalibrationParameter["Calib_ModuleSpectralSensitivity"].Value = compensationData;
            }
            // As in the other two writers, a failed SetParameter becomes OmcCmdlineException with
            // the Storage code and stops the module loop.
            try {
                (destModule as CALREFEN.Common.IParameterizable).SetParameter(destModule.CalibrationParameter);
            }
            catch (Exception ex) {
                throw new OmcCmdlineException(ex.Message, OmcCmdlineErrors.Storage);
            }
        }
        #endregion
    }
}
