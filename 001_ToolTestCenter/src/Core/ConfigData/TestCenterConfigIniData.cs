/*
 * Gives typed access to the tool's INI settings held in IniData, with each property reading or
 * writing one key of a fixed section. Most string getters return null for empty values, and many
 * also return null before IniData is set. Numbers are parsed with fallbacks, and flags are read as
 * an integer where nonzero means true. Several flag getters write the normalized '1' or '0' back
 * into IniData, so just reading them can change the stored text. Two methods look up per-device
 * module serials and a per-machine application mode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.IO.INI;

namespace Tool.TestCenter.Core.ConfigData
{
    public class TestCenterConfigIniData
    {
        /// <summary>
        /// Public section and key names can be used by other code; the private ones are reached
        /// only through the properties below.
        /// </summary>
        public const string SectionGeneral = "General";
        public const string KeyConfigDir = "ConfigDir";
        public const string KeySuppressCopyConfigDir = "SuppressCopyConfigDir";
        public const string KeyTestSpecFileName = "TestSpecFileName";
        public const string KeyTestSpecMinVersion = "TestSpecMinVersion";
        public const string KeyCheckListDir = "CheckListDir";
        public const string KeySuppressPrinterCheck = "SuppressPrinterCheck";

        public const string SectionUpdate = "Update";
        public const string KeyAutoUpdate = "AutoUpdate";
        public const string KeyAutoUpdatePath = "AutoUpdatePath";

        public const string SectionSpcDataService = "SpcDataService";
        public const string KeyPersonnelNumberUri = "PersonnelNumberUri";
        public const string KeyProductionOrdersUri = "ProductionOrdersUri";
        public const string KeyEquipmentBaseDataUri = "EquipmentBaseDataUri";
        public const string KeyMaterialDataUri = "MaterialDataUri";
        
        /// <summary>
        /// Every value in this section, whatever its key, is taken as a user name by UserNamesList.
        /// </summary>
        private const string SectionAdmin = "Admin";

        private const string SectionSaveOptions = "SaveOptions";
        private const string KeyResultGlobalDir = "ResultGlobalDir";
        private const string KeyResultLocalDir = "ResultLocalDir";

        private const string SectionDeliveryTest = "DeliveryTest";
        private const string KeyNotOlderInDaysWarning = "NotOlderInDaysWarning";
        private const string KeyNotOlderInDaysError = "NotOlderInDaysError";

        private const string SectionSimulation = "Simulation";
        private const string KeySpectrometer = "EnableSpectrometer";
        private const string KeyDeviceSerialNumber = "DeviceSerialNumber";
        private const string KeyOscxConfig = "OscxConfig";
        private const string KeyMeasurementData = "FileNameSimulatedMeasurementData";

        private const string KeyModuleSerialNumberT = "ModuleSerialNumberT";
        private const string KeyModuleSerialNumberR = "ModuleSerialNumberR";
        private const string KeyModuleSerialNumberB = "ModuleSerialNumberB";

        private const string KeyFilterChanger = "EnableFilterChanger";
        private const string KeyAteqPressure = "EnableAteqPressure";
        private const string KeyDeviceSAP = "DeviceSAP";
        private const string KeyUseEquipmentIni = "UseEquipmentIni";

        private char ModuleSerialSeparator => '/';

        /// <summary>
        /// Getters not guarded by IsInitialized, and all setters, index this directly, so it must
        /// be assigned before those are used.
        /// </summary>
        public IniData IniData { get; set; }

        /// <summary>
        /// Reports only whether IniData is set, not whether any section or key exists.
        /// </summary>
        public bool IsInitialized => IniData != null;

        public string ConfigDirGlobal
        {
            get
            {
                // Null or whitespace-only values are reported as null; for example, '  ' gives
                // null.
                if (!IsInitialized || string.IsNullOrWhiteSpace(IniData[SectionGeneral][KeyConfigDir]))
                    return null;
                return IniData[SectionGeneral][KeyConfigDir];
            }
            set => IniData[SectionGeneral][KeyConfigDir] = value;
        }

        public bool SuppressCopyConfigDirGlobal
        {
            get
            {
                // Defaults to true: only a stored integer 0 turns it off, so a missing value, '1',
                // '5' or 'abc' all read as true.
                var result = true;
                if (int.TryParse(IniData[SectionGeneral][KeySuppressCopyConfigDir], out var intResult))
                {
                    if (intResult == 0)
                        result = false;
                }
                // Writing back through the setter replaces the stored text with '1' or '0', so
                // 'abc' becomes '1'.
                SuppressCopyConfigDirGlobal = result;

                return result;
            }
            // Booleans are stored as '1' or '0', and any nonzero integer is read back as true.
            set => IniData[SectionGeneral][KeySuppressCopyConfigDir] = value ? "1" : "0";
        }

        public bool SuppressPrinterCheck
        {
            get
            {
                // Defaults to false: only a stored nonzero integer enables it. The getter writes
                // the result back as '1' or '0'.
                var result = int.TryParse(IniData[SectionGeneral][KeySuppressPrinterCheck], out var intResult)
                             && intResult != 0;
                SuppressPrinterCheck = result;
                return result;
            }
            set => IniData[SectionGeneral][KeySuppressPrinterCheck] = value ? "1" : "0";
        }

        public string TestSpecFileNameWithoutPath
        {
            get => IniData[SectionGeneral][KeyTestSpecFileName];
            set => IniData[SectionGeneral][KeyTestSpecFileName] = value;
        }

        public int TestSpecMinVersion
        {
            get
            {
                // A missing or non-integer value reads as 0.
                return !int.TryParse(IniData[SectionGeneral][KeyTestSpecMinVersion], out var intValue)
                    ? 0
                    : intValue;
            }
            set => IniData[SectionGeneral][KeyTestSpecMinVersion] = value.ToString();
        }

        public string CheckListDir
        {
            get
            {
                if (!IsInitialized)
                    return null;
                var checkListDir = IniData[SectionGeneral][KeyCheckListDir];
                // Empty values are reported as null, as are reads made before IniData is set.
                return !string.IsNullOrEmpty(checkListDir) ? checkListDir : null;
            }
            set => IniData[SectionGeneral][KeyCheckListDir] = value;
        }

        public string AutoUpdatePath
        {
            // Returned raw, even when empty, and not guarded by IsInitialized.
            get => IniData[SectionUpdate][KeyAutoUpdatePath];
            set => IniData[SectionUpdate][KeyAutoUpdatePath] = value;
        }

        public bool AutoUpdate
        {
            get
            {
                // Unlike the other flags, a missing or non-integer value, or no IniData at all,
                // means enabled, and nothing is written back.
                if (!IsInitialized || !int.TryParse(IniData[SectionUpdate][KeyAutoUpdate], out var intValue))
                    intValue = 1;
                return intValue != 0;
            }
            set => IniData[SectionUpdate][KeyAutoUpdate] = value ? "1" : "0";
        }

        public string PersonnelNumberUri
        {
            get
            {
                if (!IsInitialized)
                    return null;
                // The four service URIs share one pattern: null before IniData is set or when the
                // value is empty.
                var personnelNumberData = IniData[SectionSpcDataService][KeyPersonnelNumberUri];
                return !string.IsNullOrEmpty(personnelNumberData) ? personnelNumberData : null;
            }

            set => IniData[SectionSpcDataService][KeyPersonnelNumberUri] = value;
        }

        public string ProductionOrdersUri
        {
            get
            {
                if (!IsInitialized)
                    return null;
                var productionOrdersData = IniData[SectionSpcDataService][KeyProductionOrdersUri];
                return !string.IsNullOrEmpty(productionOrdersData) ? productionOrdersData : null;
            }

            set => IniData[SectionSpcDataService][KeyProductionOrdersUri] = value;
        }

        public string EquipmentBaseDataUri
        {
            get
            {
                if (!IsInitialized)
                    return null;
                var equipmentBaseData = IniData[SectionSpcDataService][KeyEquipmentBaseDataUri];
                return !string.IsNullOrEmpty(equipmentBaseData) ? equipmentBaseData : null;
            }

            set => IniData[SectionSpcDataService][KeyEquipmentBaseDataUri] = value;
        }

        public string MaterialDataUri
        {
            get
            {
                if (!IsInitialized)
                    return null;
                var materialData = IniData[SectionSpcDataService][KeyMaterialDataUri];
                return !string.IsNullOrEmpty(materialData) ? materialData : null;
            }

            set => IniData[SectionSpcDataService][KeyMaterialDataUri] = value;
        }

        public List<string> UserNamesList
        {
            get
            {
                if (!IsInitialized)
                    return null;
                // Collects the section's values in enumeration order. A null section gives null
                // rather than an empty list.
                var section = IniData[SectionAdmin];
                return section == null ? null : section.Select(keyData => keyData.Value).ToList();
            }
        }

        public string ResultGlobalDir
        {
            get
            {
                if (!IsInitialized)
                    return null;
                // The result directories follow the same null-for-empty pattern as the URIs.
                var resultGlobalDir = IniData[SectionSaveOptions][KeyResultGlobalDir];
                return !string.IsNullOrEmpty(resultGlobalDir) ? resultGlobalDir : null;
            }
            set => IniData[SectionSaveOptions][KeyResultGlobalDir] = value;
        }

        public string ResultLocalDir
        {
            get
            {
                if (!IsInitialized)
                    return null;
                var resultLocalDir = IniData[SectionSaveOptions][KeyResultLocalDir];
                return !string.IsNullOrEmpty(resultLocalDir) ? resultLocalDir : null;
            }
            set => IniData[SectionSaveOptions][KeyResultLocalDir] = value;
        }
        
        public double? NotOlderInDaysWarning
        {
            get
            {
                // Parsed with the invariant culture, so '1.5' means one and a half days. A missing
                // or unparsable value gives null.
                return !double.TryParse(IniData[SectionDeliveryTest][KeyNotOlderInDaysWarning],
                    NumberStyles.Any,
                    CultureInfo.InvariantCulture,
                    out var result)
                    ? null
                    : result;
            }
            // Null is stored as an empty string, which the getter reads back as null.
            set => IniData[SectionDeliveryTest][KeyNotOlderInDaysWarning] =
                value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : "";
        }

        public double? NotOlderInDaysError
        {
            get
            {
                // Same parsing and null rules as NotOlderInDaysWarning.
                return !double.TryParse(IniData[SectionDeliveryTest][KeyNotOlderInDaysError],
                    NumberStyles.Any,
                    CultureInfo.InvariantCulture,
                    out var result)
                    ? null
                    : result;
            }
            set => IniData[SectionDeliveryTest][KeyNotOlderInDaysError] =
                value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : "";
        }

        public bool HwDeviceMustBeSimulated
        {
            get
            {
                // A nonzero integer under EnableSpectrometer means true and anything else false.
                // The normalized value is written back on every read.
                var simulateDevice = int.TryParse(IniData[SectionSimulation][KeySpectrometer], out var intResult) 
                                      && (intResult != 0);
                HwDeviceMustBeSimulated = simulateDevice;
                return simulateDevice;
            }
            set => IniData[SectionSimulation][KeySpectrometer] = (value ? "1" : "0");
        }

        public bool FilterChangerMustBeSimulated
        {
            get
            {
                // Same rule and write-back as HwDeviceMustBeSimulated, using EnableFilterChanger.
                var simulate = int.TryParse(IniData[SectionSimulation][KeyFilterChanger], out var intResult)
                               && (intResult != 0);
                FilterChangerMustBeSimulated = simulate;
                return simulate;
            }
            set => IniData[SectionSimulation][KeyFilterChanger] = (value ? "1" : "0");
        }

        public bool AteqPressureMustBeSimulated
        {
            get
            {
                // Same rule and write-back, using EnableAteqPressure.
                var simulate = int.TryParse(IniData[SectionSimulation][KeyAteqPressure], out var intResult)
                               && (
                                   intResult != 0);
                AteqPressureMustBeSimulated = simulate;
                return simulate;
            }
            set => IniData[SectionSimulation][KeyAteqPressure] = (value ? "1" : "0");
        }

        public string HwDeviceSerialNumberSimulated
        {
            // These simulation strings are raw text, checked neither against IsInitialized nor for
            // emptiness, unlike the guarded getters above.
            get => IniData[SectionSimulation][KeyDeviceSerialNumber];
            set => IniData[SectionSimulation][KeyDeviceSerialNumber] = value;
        }

        public string HwDeviceOscxConfigSimulated
        {
            get => IniData[SectionSimulation][KeyOscxConfig];
            set => IniData[SectionSimulation][KeyOscxConfig] = value;
        }

        public string FileNameSimulatedMeasurementData
        {
            get => IniData[SectionSimulation][KeyMeasurementData];
            set => IniData[SectionSimulation][KeyMeasurementData] = value;
        }

        public string HwDeviceSapSimulated
        {
            get => IniData[SectionSimulation][KeyDeviceSAP];
            set => IniData[SectionSimulation][KeyDeviceSAP] = value;
        }

        /// <summary>
        /// Kept in the Simulation section; it defaults to false and normalizes the stored value on
        /// read.
        /// </summary>
        public bool UseEquipmentIni
        {
            get
            {
                var result = int.TryParse(IniData[SectionSimulation][KeyUseEquipmentIni], out var intResult) 
                             && (intResult != 0);
                UseEquipmentIni = result;
                return result;
            }
            set => IniData[SectionSimulation][KeyUseEquipmentIni] = (value ? "1" : "0");
        }

        /// <summary>
        /// Returns the module serials for one measurement channel, looking first in a section named
        /// after the device serial and then in Simulation.
        /// </summary>
        public string[] GetHwModuleSerialNumberSimulated(string deviceSerial, SpectralMeasurementChannelType type)
        {
            // A null or empty device serial, or a channel type without a key, yields null.
            if (string.IsNullOrEmpty(deviceSerial))
                return null;

            // Transmission, Reflection and Bypass map to the keys ending in T, R and B; any other
            // channel type has no key.
            var keyIniData = type switch
            {
                SpectralMeasurementChannelType.Transmission => KeyModuleSerialNumberT,
                SpectralMeasurementChannelType.Reflection => KeyModuleSerialNumberR,
                SpectralMeasurementChannelType.Bypass => KeyModuleSerialNumberB,
                _ => null
            };

            if (keyIniData == null)
                return null;

            // A device-specific entry overrides the shared Simulation entry only when it is not
            // blank.
            var moduleSerial = IniData[deviceSerial][keyIniData];

            if (string.IsNullOrWhiteSpace(moduleSerial))
                moduleSerial = IniData[SectionSimulation][keyIniData];

            if (string.IsNullOrWhiteSpace(moduleSerial))
                return null;

            // One value may hold several serials; for example, ' M1 / M2 //' gives ['M1', 'M2']
            // after trimming and dropping empty parts.
            return moduleSerial.Split(ModuleSerialSeparator,
                StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        /// <summary>
        /// Reads the mode stored under the machine name in section ApplicationMode and falls back
        /// to defaultMode when the entry is blank.
        /// </summary>
        public string GetApplicationModeByMachineName(string machineName, string defaultMode)
        {
            const string sectionApplicationMode = "ApplicationMode";
            // The machine name is the key, so each machine can have its own entry in the shared
            // section.
            var mode = IniData[sectionApplicationMode][machineName];
            if (string.IsNullOrWhiteSpace(mode))
            {
                mode = defaultMode;
            }
            return mode;
        }
    }
}
