/*
 * Static helpers that drive spectrometer hardware for the test center. They cover finding devices,
 * with a fallback to a stored equipment file that can be turned into a simulation, and
 * initializing and de-initializing with retries, profile switches and reference measurements with
 * result files. They also let callers switch digital outputs, multiplexers and lamps by hand. Most
 * entry points take an ISpectrometerDevice and act on the first parent component when that is a
 * spectrometer device, otherwise on the device itself. Static dictionaries, the current
 * referencing service and a cancel flag carry state between calls, so PushAverages must come
 * before PopAverages and DigOutManualWrite before DigOutManualReset.
 */
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using CALREFEN;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Actions;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.DeviceHandling;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Driver.TestEquipment;
using CALREFEN.Extensions;
using CALREFEN.IO;
using CALREFEN.IO.INI;
using CALREFEN.IO.Extensions;
using CALREFEN.Math.Compensation;

using CALREFEN.Referencing;
using CALREFEN.Toolkit;
using Tool.TestCenter.AppController.Composable;
using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.Workflow.Tasks;
using Update.SystemControlApi;
using EventManager = CALREFEN.Toolkit.EventManager;

namespace Tool.TestCenter.Core.HardwareDevice;

public partial class TcHardwareDeviceManager
{
    /// <summary>
    /// Default number of attempts for scanning, initializing and de-initializing.
    /// EnsureInitialization and EnsureDeInitialization fall back to these when the caller gives no
    /// count.
    /// </summary>
    private const int MaxScanTryDefault = 5;
    private const int MaxInitTryDefault = 5;
    private const int MaxDeInitTryDefault = 5;
    /// <summary>
    /// Milliseconds to wait between scan, init and de-init retries. InitHardware also uses it as
    /// the ping timeout, so an Ethernet device must answer within 2 s.
    /// </summary>
    private const int MaxInitDelay = 2000;

    /// <summary>
    /// Maps each device to the digital-out bits changed through DigOutManualWrite and the value
    /// each bit had just before its latest write. DigOutManualReset writes these values back and
    /// drops the entry. After two writes to the same bit, the value read before the second write is
    /// the one kept.
    /// </summary>
    private static readonly Dictionary<ISpectrometerDevice, Dictionary<int, bool>> _dictDevToDigOut = new();

    public static int MaxInitTry { get; set; } = MaxInitTryDefault;
    public static int MaxDeInitTry { get; set; } = MaxDeInitTryDefault;

    /// <summary>
    /// Holds one snapshot of sample and reference averages per measurement unit. PushAverages
    /// replaces any earlier snapshot, so there is one level only, not a stack. PopAverages restores
    /// from it but leaves the entry in place.
    /// </summary>
    private static readonly Dictionary<ISpectralMeasurementUnit, Tuple<uint[], uint[]>> _dictSmuToAverages = new();

    private static IInputRequestManager _inputManager = null;

    #region Scan

    /// <summary>
    /// With a non-empty simulated serial the hardware scan is skipped completely, so the fallback
    /// file is the only source of a device. Example: serial "" and no hardware found gives the
    /// device from the fallback file as it is stored. Serial "X" gives the same device converted to
    /// simulation and carrying serial "X". The returned list may be empty.
    /// </summary>
    public static List<ISpectrometerDevice> ScanDevices(string hwDeviceSerialNumberSimulated, string oscxFallback, int maxTryCount = MaxScanTryDefault, Action<int> currentTryCountAction = null)
    {
        var list = new List<ISpectrometerDevice>();
        bool simulation = !string.IsNullOrEmpty(hwDeviceSerialNumberSimulated);

        if (!simulation)
            list = ScanDevices(maxTryCount, currentTryCountAction);

        // The fallback is tried only when nothing was found, the path is non-empty and the file
        // exists. Otherwise the scan result, possibly empty, is returned unchanged.
        if (list.Count == 0 && !string.IsNullOrEmpty(oscxFallback) && File.Exists(oscxFallback))
        {
            #region simulation after try

            LogInfo("Try creating device from '" + oscxFallback + "'");
            // When creation fails, the message is logged as a warning. It is localized and
            // formatted only when parameters came back with it, and the list stays empty.
            if (CreateEquipment(oscxFallback, null, null, out var tmpEq, out var tmpDev, out var createErrorMessage, out var createErrorMessageParameters))
            {
                if (simulation)
                {
                    // The conversion to simulation may change CheckProfileCompatibility, so the
                    // flag is read before the conversion and written back after it.
                    bool oldValue = tmpDev.CheckProfileCompatibility;
                    ConvertToSimulationContext.ConvertToSimulation(tmpDev);
                    tmpDev.CheckProfileCompatibility = oldValue;
                    // The serial is set after the conversion so that the simulated units carry the
                    // requested serial. SetDeviceSerial also fills in module serials when this
                    // value equals the test manager's simulated serial.
                    SetDeviceSerial(tmpDev, hwDeviceSerialNumberSimulated);
                }

                list.Add(tmpDev);
                // The warning depends on the first spectral unit's IsSimulated flag. A fallback
                // file that describes real hardware therefore adds its device without the warning.
                if (IsSimulated(tmpDev))
                    LogWarn("Device will be SIMULATED !!!");
            }
            else
                LogWarn(createErrorMessageParameters == null ? createErrorMessage : createErrorMessage.Localize().Format(createErrorMessageParameters));

            #endregion
        }

        return list;
    }

    /// <summary>
    /// Each attempt runs DeviceScanner.Scan, keeps only spectrometer devices and reports the
    /// 1-based attempt number through the callback. The first non-empty result is returned.
    /// Example: maxTryCount 5 with no hardware gives five scans and five 2 s pauses, about 10 s,
    /// then an empty list. With maxTryCount 0 or less no scan runs at all.
    /// </summary>
    public static List<ISpectrometerDevice> ScanDevices(int maxTryCount = MaxScanTryDefault, Action<int> currentTryCountAction = null)
    {
        for (int scanCounter = 1; scanCounter <= maxTryCount; scanCounter++)
        {
            var list = DeviceScanner.Scan().OfType<ISpectrometerDevice>().ToList();
            currentTryCountAction?.Invoke(scanCounter);

            // With fewer than two tries the first result is returned even when empty, which avoids
            // the pause.
            if (list.Count > 0 || maxTryCount < 2) return list;

            // The pause also follows the last failed attempt, before the empty list is returned.
            Thread.Sleep(MaxInitDelay);
        }

        return new List<ISpectrometerDevice>();
    }

    /// <summary>
    /// Applies the switch to every measurement unit of the resolved device. For a device nested in
    /// a parent, the parent's units are affected, not only those of the child.
    /// </summary>
    public static void AccelerateMeasurement(ISpectrometerDevice dev, bool activate = true)
    {
        foreach (var mu in (dev.ParentComponents.Values.FirstOrDefault() as ISpectrometerDevice ?? dev).MeasurementUnits)
        {
            AccelerateMeasurement(mu, activate);
        }
    }

    public static void AccelerateMeasurement(IMeasurementUnit mu, bool activate = true)
    {
        // Sets SimulatedMeasuringTime on every simulated module found below the unit. Units built
        // only from real hardware have no such modules and stay unchanged.
        mu.FindChildComponentsOfTypeRecursive<ISimulatedModule>().ForEach(x => x.SimulatedMeasuringTime = activate);
    }


    #endregion

    /// <summary>
    /// Outside debug mode this always returns true without checking. The full consistency check
    /// runs only when ApplicationSettings reports debug.
    /// </summary>
    public static bool IsConsistent(IComposable comp, string prefix = "", bool checkEquipment = true)
    {
        return !ApplicationSettings.IsDebug() || SpectrometerDeviceBase.IsConsistent(comp, prefix, checkEquipment);
    }

    /// <summary>
    /// A null component counts as not initialized.
    /// </summary>
    public static bool IsInitialized(IInitializableComposable comp) => comp?.IsInitialized ?? false;

    /// <summary>
    /// Compares the active profile of the parent device, or of the device itself, with the
    /// requested name, using invariant culture and ignoring case.
    /// </summary>
    public static bool IsRequiredProfileActive(ISpectrometerDevice dev, string requiredProfile)
    {
        var realDev = dev.ParentComponents.Values.FirstOrDefault() as ISpectrometerDevice ?? dev;
        if (realDev == null) return false;
        return realDev.ActiveProfile.Equals(requiredProfile, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Deinitializes first so that the profile is switched on an idle device. The profile is set on
    /// the parent when there is one. Without forced re-initialization the method returns true
    /// regardless of whether the deinitialization succeeded.
    /// </summary>
    public static bool ChangeActiveProfile(ISpectrometerDevice dev, string profileName, bool forceInitAfterReturn = true)
    {
        EnsureDeInitialization(dev);
        ((dev.ParentComponents.Values.FirstOrDefault() as ISpectrometerDevice) ?? dev).ActiveProfile = profileName;
        return forceInitAfterReturn ? EnsureInitialization(dev) : true;
    }

    /// <summary>
    /// Initializes with a single attempt and writes the "FactoryConfiguration" data to the parent
    /// ProfiledDevice, or to the device itself. It can then re-initialize and finally replace the
    /// profile file on disk. Any exception is logged and turned into false. A failed
    /// EnsureInitialization shows up only if a later call throws.
    /// </summary>
    public static bool SaveConfigToDevice(ISpectrometerDevice dev, string pathProfileSaved, bool forceReinitAfterSaving)
    {
        try
        {
            EnsureInitialization(dev, 1);
            ((dev.ParentComponents.Values.FirstOrDefault() as ProfiledDevice) ?? dev).SaveDataToDevice("FactoryConfiguration", null);

            if (forceReinitAfterSaving)
            {
                // DeInit is called directly, so unlike DeInitDevice no references are saved before
                // the restart. The 500 ms pause separates the de-init from the new init.
                dev.DeInit();
                Thread.Sleep(500);
                EnsureInitialization(dev, 1);
            }

            if (!string.IsNullOrEmpty(pathProfileSaved))
            {
                // File.Delete does not throw for a missing file. The new file is written only when
                // the device is a SpectrometerDeviceBase, otherwise the old file is just removed.
                File.Delete(pathProfileSaved);
                (dev as SpectrometerDeviceBase)?.DeviceProfile.Save(pathProfileSaved);
            }
        }
        catch (Exception ex)
        {
            LogError(ex);
            return false;
        }

        return true;
    }

    /// <summary>
    /// The result depends on the first spectral unit of the resolved device. A device with no
    /// spectral unit reports false.
    /// </summary>
    public static bool IsSimulated(ISpectrometerDevice dev)
    {
        return (dev.ParentComponents.Values.FirstOrDefault() as ISpectrometerDevice ?? dev)?.MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault()?.IsSimulated ?? false;
    }

    /// <summary>
    /// Only for simulated devices does this set looser critical limits on every spectral unit:
    /// integration time 100.0 and black level 0.12 percent. It also fixes the temperature of each
    /// simulated module at 25. For a ProfiledDevice the limits go to the units of each child
    /// spectrometer device, otherwise to the device's own units.
    /// </summary>
    public static void AdaptLimitsForSimulatedDev(ISpectrometerDevice dev)
    {
        if (IsSimulated(dev))
        {
            if (dev is ProfiledDevice dp)
            {
                dp.Devices.OfType<ISpectrometerDevice>().ForEach(x => x.MeasurementUnits.OfType<ISpectralMeasurementUnit>().ForEach(y =>
                {
                    y.CriticalIntegrationTime = 100.0;
                    y.CriticalBlackLevelPercent = 0.12;
                }));
            }
            else
            {
                dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>().ForEach(y =>
                {
                    y.CriticalIntegrationTime = 100.0;
                    y.CriticalBlackLevelPercent = 0.12;
                });
            }

            foreach (SimSpectrometerModule module in dev.FindChildComponentsOfTypeRecursive<SimSpectrometerModule>())
            {
                module.TemperatureInGradForSimulatedValues = 25;
            }
        }
    }

    /// <summary>
    /// Returns early when the device is already initialized and no other profile is requested.
    /// Otherwise it may switch the profile, stores the configuration for the external application,
    /// pings Ethernet devices, and runs a dedicated retry loop for two composable types. It then
    /// initializes with one attempt. If any of this throws and the test manager requires
    /// simulation, the device is converted to a simulation and initialized again. Otherwise the
    /// exception propagates.
    /// </summary>
    public static void InitHardware(ISpectrometerDevice dev, IUILink uiLink = null, string sollSerial = null, string profileName = null)
    {
        var realDev = dev.ParentComponents.Values.FirstOrDefault() as ISpectrometerDevice ?? dev;
        bool setProfile = realDev is ProfiledDevice && !string.IsNullOrEmpty(profileName);

        // The initialized state is taken from the device that was passed in, but the profile
        // comparison and the de-init act on the resolved parent.
        if (IsInitialized(dev))
        {
            if (!setProfile || realDev.ActiveProfile.Equals(profileName, StringComparison.InvariantCultureIgnoreCase))
                return;
            else
                realDev.DeInit();
        }

        if (setProfile)
        {
            // An unsupported profile is only logged, and initialization continues with whatever
            // profile is active.
            if (!realDev.ActiveProfileList.Contains(profileName))
                LogError($"Device '{realDev.ComposableType}' does not support profile '{profileName}'");
            else
                realDev.ActiveProfile = profileName;
        }

        // This runs before any connection attempt. Its errors are caught inside and logged as
        // warnings, so it never stops the initialization.
        SaveDeviceAsAspectConfig(realDev);

        var deviceAddress = realDev.DeviceAddress;
        try
        {
            // Simulated units skip the ping and the retry loop and go straight to the single
            // EnsureInitialization call below.
            if (!(realDev.MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault()?.IsSimulated ?? false))
            {
                if (realDev.ConnectionType == DeviceConnectionType.Ethernet)
                {
                    // A failed ping throws NotInitializedException. The outer catch then either
                    // rethrows it or falls back to simulation.
                    if (!Ping(deviceAddress, MaxInitDelay))
                        throw new NotInitializedException($"'{realDev.Name}' (Typ {realDev.ComposableType}) nicht erreichbar (Ping-Timeout für Adresse '{deviceAddress}')");
                }

                // Only these two exact composable type strings get the retry loop with the process
                // kill. Every other hardware type gets a single init attempt.
                if (realDev.ComposableType == "Spectrometer.Centaurus.HLab3000 Ethernet" || realDev.ComposableType == "Spectrometer.Centaurus.HLab3000Rev11 Ethernet")
                {
                    const int MaxTryNumberOfInitBreak = 5;
                    string ralsaRoExe = "RalsaRo.exe";
                    int numberOfInitTries = MaxTryNumberOfInitBreak;
                    for (int init = 1; init <= numberOfInitTries; init++)
                    {
                        var progressMessageKey = "TryInitializingDevice";
                        var progressMessagePart2 = new[] { init.ToString(), numberOfInitTries.ToString() };
                        // The progress reaches 20, 40, 60, 80 and 100 percent over the five
                        // attempts, and the flag argument is true only on the first. A false
                        // return ends the loop with an exception. With a null uiLink the
                        // comparison is never true, so no abort happens.
                        if (uiLink?.ShowProgressMessage(progressMessageKey, (init * 100.0) / numberOfInitTries, init == 1, messageParameters: progressMessagePart2) == false)
                            throw new NotInitializedException("Aborted by user");

                        try
                        {
                            // With five attempts, init % 3 == 0 holds only on attempt 3. That
                            // attempt sends taskkill through the system control client with a 1 s
                            // timeout and then waits 30 s before trying to initialize.
                            if (init % 3 == 0) // Try kill old RalsaRo software
                            {
                                uiLink?.ShowStatusMessage("TryKillDevice", true, ralsaRoExe);
                                using (var systemControl = new SystemControlNetworkClient(deviceAddress))
                                {
                                    systemControl.Execute("taskkill", $"/IM {ralsaRoExe} /F", (int)TimeSpan.FromSeconds(1).TotalMilliseconds);
                                }

                                Thread.Sleep((int)TimeSpan.FromSeconds(30).TotalMilliseconds);
                            }

                            // A successful attempt leaves the method here, so the defaulting of
                            // ReferenceMeasurementAverage at the end is not run on this path.
                            EnsureInitialization(dev, 1);
                            return;
                        }
                        catch (Exception ex)
                        {
                            LogError($"Error initializing \"{dev}\" (Attempt: {init} of {numberOfInitTries}):\r\n{ex.Message}");
                            // The exception is rethrown on the last attempt, or at once when
                            // simulation is required, so that the outer catch can switch to
                            // simulation without waiting for further attempts.
                            if (init >= numberOfInitTries || TestCenterTestManager.Instance.HwDeviceMustBeSimulated)
                                throw;
                        }
                    }
                }
            }

            // Reached for simulated units and for hardware types without the retry loop. The loop
            // above leaves only by returning or by throwing.
            EnsureInitialization(dev, 1);
        }
        catch (Exception ex)
        {
            #region simulation after try

            var tcTestManager = TestCenterTestManager.Instance;
            // Without a simulation requirement, or when the device is already simulated, the
            // original exception propagates unchanged.
            if (!tcTestManager.HwDeviceMustBeSimulated) throw;
            if (IsSimulated(dev)) throw;

            try
            {
                // The serial comes from sollSerial when given, otherwise from the test manager's
                // simulated serial. An empty result leaves the serial that the conversion
                // produced.
                ConvertToSimulationContext.ConvertToSimulation(dev);
                var serial = sollSerial ?? tcTestManager.HwDeviceSerialNumberSimulated;
                if (!string.IsNullOrEmpty(serial))
                {
                    SetDeviceSerial(dev, serial);
                }

                EnsureInitialization(dev, 1);
                (dev as SpectrometerDeviceBase)?.UpdateDeviceSpecificData();

                LogWarn("Device will be SIMULATED !!!");
            }
            catch (Exception)
            {
                // A failure anywhere in the fallback rethrows the original init exception, so the
                // caller sees why the hardware failed, not why the simulation failed.
                throw ex;
            }

            #endregion
        }

        // A spectrum source whose ReferenceMeasurementAverage is still null gets 10. Values
        // already set are kept.
        dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>().ForEach(x =>
        {
            x.SpectrumSources.ForEach(ss =>
            {
                if (ss.ReferenceMeasurementAverage == null)
                    ss.ReferenceMeasurementAverage = 10;
            });
        });
    }

    /// <summary>
    /// Returns false for an empty serial or a null device. Otherwise it sets DeviceSerial on every
    /// SpectralMeasurementUnitBase. When the serial equals the test manager's simulated serial, it
    /// also assigns module serials for the Reflection, Bypass and Transmission channels. The result
    /// stays true even if those module assignments fail.
    /// </summary>
    public static bool SetDeviceSerial(ISpectrometerDevice dev, string deviceSerial)
    {
        if (string.IsNullOrEmpty(deviceSerial) || dev is null) return false;
        var mus = dev.MeasurementUnits;
        if (mus is not null) mus.OfType<SpectralMeasurementUnitBase>().ForEach(x => x.DeviceSerial = deviceSerial);

        var tcTestManager = TestCenterTestManager.Instance;
        if (deviceSerial == tcTestManager.HwDeviceSerialNumberSimulated)
        {
            var type = SpectralMeasurementChannelType.Reflection;
            SetModuleSerial(dev, tcTestManager.GetHwModuleSerialNumberSimulated(deviceSerial, type), type);
            type = SpectralMeasurementChannelType.Bypass;
            SetModuleSerial(dev, tcTestManager.GetHwModuleSerialNumberSimulated(deviceSerial, type), type);
            type = SpectralMeasurementChannelType.Transmission;
            SetModuleSerial(dev, tcTestManager.GetHwModuleSerialNumberSimulated(deviceSerial, type), type);
        }

        return true;
    }

    /// <summary>
    /// Collects the simulated modules behind spectrum sources of the given channel type, or behind
    /// all sources when the type is Unspecified, and gives them serials in order. Example: two
    /// modules with serials {"a","b","c"} become "a" and "b", and "c" is ignored. Three modules
    /// with only two serials log a warning and change nothing.
    /// </summary>
    public static bool SetModuleSerial(ISpectrometerDevice dev, string[] moduleSerial, SpectralMeasurementChannelType type)
    {
        if (moduleSerial is not { Length: > 0 })
            return false;

        var modules = new List<SimSpectrometerModule>();

        foreach (var measurementUnit in dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>())
        {
            foreach (var spectrumSource in measurementUnit.SpectrumSources.OfType<SpectralSpectrumSource>())
            {
                if (spectrumSource.SpectralType != type && type != SpectralMeasurementChannelType.Unspecified) continue;
                if (spectrumSource.Module is SimSpectrometerModule m)
                    modules.Add(m);
            }
        }

        // One module can back several spectrum sources, so duplicates are removed before counting
        // against the available serials.
        modules = modules.Distinct().ToList();
        if (modules.Count > moduleSerial.Length)
        {
            LogWarn($"Not enough predefined module serial numbers for simulation (available: {moduleSerial.Length}, required: {modules.Count})");
            return false;
        }

        for (var i = 0; i < modules.Count; i++)
            modules.ElementAt(i).ModuleSerial = moduleSerial[i];

        return true;
    }

    /// <summary>
    /// Each check runs only when both the expected value and the value read from the component are
    /// non-empty. A null component reads as empty. Sap numbers are compared without dashes and
    /// leading zeros, ignoring case under the current culture. Example: "0012-345" versus "12345"
    /// gives "12345" on both sides and passes. The first mismatch sets errMsg to an unlocalized
    /// template with its parameters and returns false.
    /// </summary>
    public static bool MatchSapAndSerial(ICenDescriptorHandling comp, string sap, string serial, string systemTypeShort, out string errMsg, out string[] errorMsgParameters)
    {
        errorMsgParameters = null;
        errMsg = null;

        if (!string.IsNullOrEmpty(sap))
        {
            string sapForComparisonTypeSchild = sap.Replace("-", "").TrimStart('0');
            string sapExtensionInModule = $"{comp?.ReadSapNo() ?? ""}";
            if (!string.IsNullOrEmpty(sapExtensionInModule))
            {
                string sapForComparisonExtensionInModule = sapExtensionInModule.Replace("-", "").TrimStart('0');
                if (string.Compare(sapForComparisonTypeSchild, sapForComparisonExtensionInModule, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    errMsg = "Materialnummer {0} '{1}' passt nicht zur Konfiguration '{2}'";
                    // For display, only leading zeros and dashes are trimmed, so the message shows
                    // the numbers close to how they were entered.
                    errorMsgParameters = new[] { systemTypeShort, sapExtensionInModule.TrimStart('0', '-'), sap.TrimStart('0', '-') };
                    LogWarn(errMsg.Localize().Format(errorMsgParameters));
                    return false;
                }
            }
        }

        if (!string.IsNullOrEmpty(serial))
        {
            // Serials lose only leading zeros. Dashes stay significant, unlike in the sap
            // comparison above.
            string serialForComparisonTypeSchild = serial.TrimStart('0');
            string serialInModule = $"{comp?.ReadSerialNo() ?? ""}";
            if (!string.IsNullOrEmpty(serialInModule))
            {
                string serialForComparisonModule = serialInModule.TrimStart('0');
                if (string.Compare(serialForComparisonTypeSchild, serialForComparisonModule, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    errMsg = "Serialnummer {0} '{1}' passt nicht zu der des Typenschilds '{2}'";
                    errorMsgParameters = new[] { systemTypeShort, serialInModule, serial };
                    LogWarn(errMsg.Localize().Format(errorMsgParameters));
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Same serial rule as MatchSapAndSerial, but the value comes from the module's DeviceSerial
    /// and there is no sap check.
    /// </summary>
    public static bool MatchSerial(ISpectralModule comp, string serial, string systemTypeShort, out string errMsg, out string[] errorMsgParameters)
    {
        errorMsgParameters = null;
        errMsg = null;

        if (!string.IsNullOrEmpty(serial))
        {
            string serialForComparisonTypeSchild = serial.TrimStart('0');
            string serialInModule = $"{comp?.DeviceSerial ?? ""}";
            if (!string.IsNullOrEmpty(serialInModule))
            {
                string serialForComparisonModule = serialInModule.TrimStart('0');
                if (string.Compare(serialForComparisonTypeSchild, serialForComparisonModule, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    errMsg = "Serialnummer {0} '{1}' passt nicht zu der des Typenschilds '{2}'";
                    errorMsgParameters = new[] { systemTypeShort, serialInModule, serial };
                    LogWarn(errMsg.Localize().Format(errorMsgParameters));
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Returns positions in SpectrumSources for the channel type. When a VIS source exists the
    /// result is VIS followed by NIR if present. Otherwise it is the NIR source, or else the
    /// VIS_NIR source. Example: sources [VIS-Reflection, NIR-Reflection, VIS-Bypass] searched for
    /// Reflection give [0, 1]. Bypass gives [2]. A channel with no source gives an empty array.
    /// </summary>
    public static int[] GetSsIndices(ISpectralMeasurementUnit smu, SpectralMeasurementChannelType searchType)
    {
        var list = new List<int>();
        var ss = smu.GetSpectrumSource(searchType, SpectralRange.VIS);
        if (ss == null)
        {
            ss = smu.GetSpectrumSource(searchType, SpectralRange.NIR) ?? smu.GetSpectrumSource(searchType, SpectralRange.VIS_NIR, false);
            if (ss != null) list.Add(smu.SpectrumSources.IndexOf(ss));
        }
        else
        {
            list.Add(smu.SpectrumSources.IndexOf(ss));
            ss = smu.GetSpectrumSource(searchType, SpectralRange.NIR);
            if (ss != null) list.Add(smu.SpectrumSources.IndexOf(ss));
        }

        return list.ToArray();
    }

    public static bool IsSequential(ISpectrometerDevice dev)
    {
        return (dev as IMeasurementDevice).MeasurementUnits.OfType<ISpectralMeasurementUnit>().Any(IsSequential);
    }

    /// <summary>
    /// A null unit counts as neither sequential nor having a bypass. The device overloads return
    /// true when any spectral unit qualifies.
    /// </summary>
    public static bool IsSequential(ISpectralMeasurementUnit smu)
    {
        if (smu == null) return false;
        return SpectralMeasurementUnitExtensions.IsSequential(smu);
    }

    public static bool HasBypass(ISpectrometerDevice dev)
    {
        return (dev as IMeasurementDevice).MeasurementUnits.OfType<ISpectralMeasurementUnit>().Any(HasBypass);
    }

    public static bool HasBypass(ISpectralMeasurementUnit smu)
    {
        if (smu == null) return false;
        return SpectralMeasurementUnitExtensions.HasBypass(smu);
    }

    /// <summary>
    /// Returns compensation flags inferable from smu for given channel/spectrum source.
    /// </summary>
    public static ModuleCompensationFlags SupportedCompensations(ISpectrometerDevice dev, SpectralMeasurementChannelType channelType, SpectralRange spectralRange)
    {
        // Uses the device's first measurement unit. If that is not a spectral unit the overload
        // below returns no flags.
        return SupportedCompensations(dev.MeasurementUnits.FirstOrDefault() as ISpectralMeasurementUnit, channelType, spectralRange, out _);
    }

    /// <summary>
    /// Returns compensation flags inferable from smu for given channel/spectrum source.
    /// </summary>
    public static ModuleCompensationFlags SupportedCompensations(ISpectralMeasurementUnit smu, SpectralMeasurementChannelType channelType, SpectralRange spectralRange, out string moduleSerial)
    {
        // Units that are not SpectralMeasurementUnitBase yield no flags and a null serial, without
        // any exception.
        moduleSerial = null;
        ModuleCompensationFlags compensations = 0;
        if (smu is not SpectralMeasurementUnitBase smuBase) return compensations;

        // Unspecified is resolved here. A unit with Transmission results throws, Bypass is chosen
        // when supported, and Sample otherwise.
        if (channelType == SpectralMeasurementChannelType.Unspecified)
        {
            // Double beam affects only unspecified channel types
            if (smuBase.SupportResultValuesFor(SpectralMeasurementChannelType.Transmission) > 0)
                throw new NotSupportedException("Unspecified channel type for double beam spectrometer not allowed");

            channelType = smuBase.SupportResultValuesFor(SpectralMeasurementChannelType.Bypass) > 0 ? SpectralMeasurementChannelType.Bypass : SpectralMeasurementChannelType.Sample;
        }

        int numResources = smuBase.SupportResultValuesFor(channelType);
        if (numResources == 0) throw new NotSupportedException($"Channel type {channelType} not supported");
        // When the channel has exactly one source, the requested spectral range is ignored and
        // that source is used whatever its range.
        bool unknownRangeAllowed = numResources == 1;

        var ss = smuBase.SpectrumSources.OfType<SpectralSpectrumSource>().FirstOrDefault(x => x.SpectralType == channelType && (x.Module.SpectralRange == spectralRange || unknownRangeAllowed));
        if (ss == null) throw new NotSupportedException($"Specified spectrum source not found ({channelType} {spectralRange})");
        // Each compensation info that the module reports maps to one flag, so the result is the
        // union of everything the module carries.
        var mci = ss.CompensationInfo; // requires successful Init of module
        moduleSerial = ss.Module.ModuleSerial;

        if (mci.HasRevisionPixelInfo) compensations |= ModuleCompensationFlags.RevisionPixelCompensated;
        if (mci.Has3SCompensationInfo) compensations |= ModuleCompensationFlags.Correction3S;
        if (mci.HasStraylightDiffuseInfo) compensations |= ModuleCompensationFlags.StraylightDiffuse;
        if (mci.HasMatrixCompensationInfo) compensations |= ModuleCompensationFlags.Matrix;
        if (mci.HasTemperatureCompensationInfo) compensations |= ModuleCompensationFlags.InternalDetectorTemperature;
        if (mci.HasSpectralSensitivityInfo) compensations |= ModuleCompensationFlags.SpectralSensitivity;

        // WavelengthShift is added only when wave trace is applied, the channel is not
        // Transmission, and the source is NIR or the channel's only source. Example: a single
        // Sample source with ApplyWaveTrace true, queried for VIS, still gets WavelengthShift.
        if ((unknownRangeAllowed || spectralRange == SpectralRange.NIR) && smuBase.ApplyWaveTrace && channelType != SpectralMeasurementChannelType.Transmission)
            compensations |= ModuleCompensationFlags.WavelengthShift;

        return compensations;
    }

    /// <summary>
    /// Keeps only the highest set bit. The loop counts right shifts until the value reaches zero.
    /// Example: 0b1011 (11) goes 11, 5, 2, 1, so pos ends at 3 and the result is 8. Zero returns
    /// zero.
    /// </summary>
    public static ModuleCompensationFlags GetHighestFlagFromMask(ModuleCompensationFlags srcFlag)
    {
        if (srcFlag == 0) return 0;

        int pos = -1;
        for (uint x = (uint)srcFlag; x > 0; x >>= 1)
            pos++;

        return (ModuleCompensationFlags)(1 << pos);
    }

    /// <summary>
    /// Pushes every spectral unit even after a failure and returns false if any unit could not be
    /// pushed.
    /// </summary>
    public static bool PushAverages(ISpectrometerDevice dev)
    {
        if (dev is null) return false;

        bool ret = true;
        foreach (var smu in dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>())
            if (!PushAverages(smu))
                ret = false;

        return ret;
    }

    /// <summary>
    /// A null unit gives false. Any earlier snapshot is removed first, so a unit whose parameters
    /// are not SpectralUnitParameter ends with no snapshot and returns false.
    /// </summary>
    public static bool PushAverages(ISpectralMeasurementUnit smu)
    {
        if (smu is null) return false;

        if (_dictSmuToAverages.ContainsKey(smu))
            _dictSmuToAverages.Remove(smu);

        if (smu.GetUnitParameter() is SpectralUnitParameter sup)
        {
            // The snapshot holds what ShallowCopy returns for both average arrays. Together they
            // go into a tuple keyed by the unit.
            var smAverages = sup.SampleMeasurementAverages.ShallowCopy();
            var refAverages = sup.ReferenceMeasurementAverages.ShallowCopy();

            var tupleSP = Tuple.Create(smAverages, refAverages);
            _dictSmuToAverages.Add(smu, tupleSP);
            return true;
        }

        return false;
    }

    public static bool PopAverages(ISpectrometerDevice dev)
    {
        if (dev is null) return false;

        bool ret = true;
        foreach (var smu in dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>())
            if (!PopAverages(smu))
                ret = false;

        return ret;
    }

    /// <summary>
    /// Without a snapshot for the unit this returns false. The snapshot values are written element
    /// by element into the current parameter arrays, which must be at least as long as the stored
    /// ones. The parameters are then set back on the unit. The snapshot is kept, so Pop can be
    /// repeated.
    /// </summary>
    public static bool PopAverages(ISpectralMeasurementUnit smu)
    {
        if (smu == null || !_dictSmuToAverages.ContainsKey(smu))
            return false;

        if (smu.GetUnitParameter() is SpectralUnitParameter sup)
        {
            var tupleSP = _dictSmuToAverages[smu];

            for (int i = 0; i < (tupleSP.Item1?.Length ?? 0); ++i)
                sup.SampleMeasurementAverages[i] = tupleSP.Item1[i];
            for (int i = 0; i < (tupleSP.Item2?.Length ?? 0); ++i)
                sup.ReferenceMeasurementAverages[i] = tupleSP.Item2[i];

            smu.SetUnitParameter(sup);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns -1 for a null unit and 1 on success. The first negative result from
    /// DetermineIntegrationTime is returned as it is.
    /// </summary>
    public static int DetermineIntegrationTimes(ISpectralMeasurementUnit smu)
    {
        if (smu == null)
        {
            LogError("Kein Spektrometer konfiguriert.");
            return -1;
        }

        foreach (var type in Enum.GetValues(typeof(SpectralMeasurementChannelType)).Cast<SpectralMeasurementChannelType>())
        {
            if (smu.SupportResultValuesFor(type) > 0)
            {
                // The target is the middle of the warning window and the tolerance is half its
                // width, both as fractions of one. Example: warning max 90 and min 70 give target
                // 160/200 = 0.8 and tolerance 20/200 = 0.1.
                double targetUpperLimitPercent = (smu.ReferenceVerification.WarningMaxSignalLevelPercent + smu.ReferenceVerification.WarningMinSignalLevelPercent) / 200.0;
                double tolerancePercent = (smu.ReferenceVerification.WarningMaxSignalLevelPercent - smu.ReferenceVerification.WarningMinSignalLevelPercent) / 200.0;
                int result = smu.DetermineIntegrationTime(type, targetUpperLimitPercent, tolerancePercent, -1.0, 20);
                if (result < 0)
                {
                    LogError($"Fehler beim Bestimmen der Integrationszeit für Typ {type}: {result}");
                    return result;
                }
            }
        }

        return 1;
    }

    /// <summary>
    /// Turns on the listing of sub-components only for this query. The finally block restores the
    /// previous value even when reading from hardware throws.
    /// </summary>
    public static List<DeviceHardwareInfo> GetDeviceHardwareInfo(ISpectrometerDevice dev)
    {
        if (dev == null)
            return null;

        var oldValue = dev.ListSubComponentsForDeviceInformation;
        try
        {
            dev.ListSubComponentsForDeviceInformation = true;
            return dev.GetDeviceInfoFromHardware();
        }
        finally
        {
            dev.ListSubComponentsForDeviceInformation = oldValue;
        }
    }

    /// <summary>
    /// These read and write helpers pass straight to the component. Exceptions propagate, and
    /// WriteProductRevision returns true whenever the write does not throw.
    /// </summary>
    public static uint ReadFirmwareBundleVersion(ICenDescriptorHandling comp)
    {
        return comp.ReadFirmwareBundleVersion();
    }

    public static uint ReadElectronicRevision(ICenDescriptorHandling comp)
    {
        return comp.ReadDeviceRevision();
    }

    public static string ReadProductRevision(ICenDescriptorHandling comp)
    {
        return comp.ReadProductRevision();
    }

    public static bool WriteProductRevision(ICenDescriptorHandling comp, string revision)
    {
        comp.WriteProductRevision(revision);
        return true;
    }

    /// <summary>
    /// Any exception, for example an unresolvable host, counts as unreachable, as does any reply
    /// status other than Success.
    /// </summary>
    public static bool Ping(string hostNameOrAddress, int timeout)
    {
        try
        {
            using var pingSender = new Ping();
            var reply = pingSender.Send(hostNameOrAddress, timeout);
            if (reply is { Status: IPStatus.Success }) return true;
        }
        catch (Exception)
        {
        }

        return false;
    }

    /// <summary>
    /// Type "C" needs a serial for every component except "C_Lamp", compared case-insensitively.
    /// Type "E" never needs one, and every other type always does.
    /// </summary>
    public static bool RequiresSerialNumber(string systemTypeShort, string componentName) =>
        systemTypeShort switch
        {
            "C" => string.Compare(componentName, "C_Lamp", StringComparison.InvariantCultureIgnoreCase) != 0,
            "E" => false,
            _ => true
        };

    /// <summary>
    /// Looks under the first measurement unit for a spectral module, but only for type "C"
    /// components other than "C_Lamp" and for unlisted types. "P", "L" and "E" return null here
    /// even though RequiresSerialNumber is true for "P" and "L".
    /// </summary>
    public static IComposable GetComposableForSerialNumbers(ISpectrometerDevice dev, string systemTypeShort, string componentName)
    {
        var mu = dev.MeasurementUnits.FirstOrDefault();
        IEnumerable<IComposable> coll = null;
        switch (systemTypeShort)
        {
            case "C":
                if (string.Compare(componentName, "C_Lamp", StringComparison.InvariantCultureIgnoreCase) == 0)
                    break;
                coll = mu.FindChildComponentsOfTypeRecursive<ISpectralModule>();
                break;
            case "P":
                break;
            case "L":
                break;
            case "E":
                break;
            default:
                coll = mu.FindChildComponentsOfTypeRecursive<ISpectralModule>();
                break;
        }

        return coll?.Distinct().FirstOrDefault();
    }

    /// <summary>
    /// The component searched depends on the type: "L" looks for the continuous lamp, "P" for the
    /// revolver multiplexer, and unlisted types for the spectrometer module. "E" and "C" return
    /// null. Only the first distinct match is returned.
    /// </summary>
    public static ICenDescriptorHandling GetComposableForSerialAndSapNumbers(ISpectrometerDevice dev, string systemTypeShort)
    {
        var mu = dev.MeasurementUnits.FirstOrDefault();
        IEnumerable<ICenDescriptorHandling> coll = null;
        switch (systemTypeShort)
        {
            case "L":
                coll = mu.FindChildComponentsOfTypeRecursive<CenSpectrometerContinuousLampBase>();
                break;
            case "P":
                coll = mu.FindChildComponentsOfTypeRecursive<CenSpectrometerRevolverMultiplexerOss>();
                break;
            case "E":
                break;
            case "C":
                break;
            default:
                coll = mu.FindChildComponentsOfTypeRecursive<CenSpectrometerModule>();
                break;
        }

        return coll?.Distinct().FirstOrDefault();
    }

    #region Collection manual DigOut and Multiplexer

    /// <summary>
    /// Handle digital out and return old value
    /// </summary>
    public static bool DigOutManualWrite(ISpectrometerDevice dev, int bit, bool set, bool remember = true)
    {
        // Uses the first digital output channel found below the device. With no channel the method
        // returns false, the same value as an old bit that was off, so the result cannot tell
        // these cases apart.
        var doch = FindDO(dev);
        if (doch == null) return false;

        var oldValue = ReadDo(doch, bit);
        WriteDo(doch, bit, set);
        // The bit's previous value is remembered only when remember is true, so bits written with
        // remember false are not undone by DigOutManualReset.
        if (remember)
        {
            if (!_dictDevToDigOut.ContainsKey(dev))
                _dictDevToDigOut.Add(dev, new Dictionary<int, bool>());

            if (!_dictDevToDigOut[dev].ContainsKey(bit))
                _dictDevToDigOut[dev].Add(bit, oldValue);
            else
                _dictDevToDigOut[dev][bit] = oldValue;
        }

        return oldValue;
    }

    /// <summary>
    /// Reset digital out to the old value
    /// </summary>
    public static void DigOutManualReset(ISpectrometerDevice dev)
    {
        // Without a channel the remembered values stay stored for a later call. Otherwise each
        // remembered bit is written back and the device's entry is removed.
        var doch = FindDO(dev);
        if (doch == null) return;
        if (_dictDevToDigOut.ContainsKey(dev))
        {
            foreach (var kv in _dictDevToDigOut[dev])
                WriteDo(doch, kv.Key, kv.Value);

            _dictDevToDigOut.Remove(dev);
        }
    }

    private static IDigitalOutputChannel FindDO(ISpectrometerDevice dev)
    {
        var list = dev.FindChildComponentsOfTypeRecursive<IDigitalOutputChannel>();
        if (list == null) return null;

        return list.FirstOrDefault();
    }

    private static bool ReadDo(IDigitalOutputChannel channel, int bit)
    {
        // Reads the whole channel and picks one bit. A bit index outside the channel length
        // throws.
        return channel.Read().Data.Value[bit];
    }

    private static void WriteDo(IDigitalOutputChannel channel, int bit, bool set)
    {
        // Both arrays have the channel's length. The pattern is true only at the target index and
        // the value holds the requested state there, with all other entries false.
        bool[] value = new bool[channel.Length], pattern = new bool[channel.Length];
        pattern[bit] = true;
        value[bit] = set;
        channel.Write(new DigitalArgument(value, pattern));
    }

    /// <summary>
    /// Looks at the first non-Transmission source that has multiplexers and takes its first
    /// multiplexer mapping. With a behavior given, pos is that behavior's channel from the mapping.
    /// The multiplexer returned is the one whose UniqueID equals the mapping's GUID, or null.
    /// </summary>
    private static ISpectralMultiplexerControl FindMux(ISpectralMeasurementUnit smu, SpectralOperationBehavior? beh, out uint? pos)
    {
        pos = null;
        var ss = smu?.SpectrumSources.FirstOrDefault(x => x.SpectralType != SpectralMeasurementChannelType.Transmission && x.Multiplexers?.Count > 0);
        var mapping = ss?.OperationBehaviourMapping.MultiplexerSettings.FirstOrDefault();
        if (mapping == null) return null;

        if (beh != null)
            pos = mapping.GetChannel(beh.Value);

        return ss?.Multiplexers.FirstOrDefault(x => x.UniqueID == mapping.MultiplexerGuid);
    }

    /// <summary>
    /// Works only when the multiplexer supports positioning and a position was found, otherwise it
    /// returns false. It drives synchronously under manual control. The finally block restores the
    /// earlier ManualControl unless keepManual is set, also when driving throws.
    /// </summary>
    public static bool MuxManualMoveForSampleAnalogTo(ISpectralMeasurementUnit smu, SpectralOperationBehavior beh, bool keepManual)
    {
        var mux = FindMux(smu, beh, out uint? pos);
        if (mux is IMultiplexerPosition mp && pos != null)
        {
            var valueBefore = mux.ManualControl;
            try
            {
                mux.ManualControl = true;
                mp.DriveToPositionSync(pos.Value);
                return true;
            }
            finally
            {
                if (!keepManual) mux.ManualControl = valueBefore;
            }
        }

        return false;
    }

    /// <summary>
    /// Switches manual control off outright rather than back to an earlier value, which undoes a
    /// keepManual move.
    /// </summary>
    public static void MuxManualMoveReset(ISpectralMeasurementUnit smu)
    {
        var mux = FindMux(smu, null, out _);
        if (mux != null)
        {
            mux.ManualControl = false;
        }
    }

    /// <summary>
    /// Mirrors FindMux for continuous lamps. lampOn is whether the mapping opens the measuring beam
    /// for the behavior, or null when no behavior is given.
    /// </summary>
    private static ISpectralContinuousLampControl FindLamp(ISpectralMeasurementUnit smu, SpectralOperationBehavior? beh, out bool? lampOn)
    {
        lampOn = null;
        var ss = smu?.SpectrumSources.FirstOrDefault(x => x.SpectralType != SpectralMeasurementChannelType.Transmission && x.ContinuousLamps?.Count > 0);
        var mapping = ss?.OperationBehaviourMapping.LampSettings.FirstOrDefault();
        if (mapping == null) return null;

        if (beh != null)
            lampOn = mapping.MeasuringBeamOpen(beh.Value);

        return ss?.ContinuousLamps.FirstOrDefault(x => x.UniqueID == mapping.LampGuid);
    }

    /// <summary>
    /// Sets manual control and the beam state, then switches the lamp. When switching on, it polls
    /// every 100 ms until the lamp reports nominal power, and returns false once timeoutMs has
    /// passed, about 300 polls for 30000 ms. Switching off returns true without waiting.
    /// ManualControl is restored unless keepManual is set.
    /// </summary>
    private static bool LampManualSwitch(ISpectralContinuousLampControl lamp, bool lampOn, bool keepManual, int timeoutMs)
    {
        var valueBefore = lamp.ManualControl;
        try
        {
            lamp.ManualControl = true;
            lamp.MeasuringBeamOpen = lampOn;
            lamp.Switch();
            if (lampOn)
            {
                var sw = new Stopwatch();
                sw.Start();
                while (lamp.RuntimeState != SpectralContinuousLampRuntimeState.AtNominalPowerLevel)
                {
                    if (sw.ElapsedMilliseconds > timeoutMs)
                        return false;
                    Thread.Sleep(100);
                }
            }

            return true;
        }
        finally
        {
            if (!keepManual) lamp.ManualControl = valueBefore;
        }
    }

    /// <summary>
    /// Returns false when no lamp mapping exists. Otherwise the on or off state comes from the
    /// mapping for the given behavior, not from the caller.
    /// </summary>
    public static bool LampManualSwitchForSampleAnalogTo(ISpectralMeasurementUnit smu, SpectralOperationBehavior beh, bool keepManual, int timeoutMs = 30000)
    {
        var lamp = FindLamp(smu, beh, out bool? lampOn);
        if (lamp == null || lampOn == null) return false;
        return LampManualSwitch(lamp, lampOn.Value, keepManual, timeoutMs);
    }

    public static bool LampManualSwitch(ISpectralMeasurementUnit smu, bool lampOn, bool keepManual, int timeoutMs = 30000)
    {
        var lamp = FindLamp(smu, null, out _);
        if (lamp == null) return false;
        return LampManualSwitch(lamp, lampOn, keepManual, timeoutMs);
    }

    /// <summary>
    /// Like MuxManualMoveReset, this clears manual control rather than restoring an earlier value.
    /// </summary>
    public static void LampManualSwitchReset(ISpectralMeasurementUnit smu)
    {
        var lamp = FindLamp(smu, null, out _);
        if (lamp != null)
        {
            lamp.ManualControl = false;
        }
    }
    #endregion

    /// <summary>
    /// Returns the first connection component under the first measurement unit. The device-family
    /// checks below pass this result, which may be null, to DriverComposableFactory.
    /// </summary>
    public static IComposable GetConnectionComposable(ISpectrometerDevice dev)
    {
        var mu = dev.MeasurementUnits.FirstOrDefault();
        return mu?.FindChildComponentsOfTypeRecursive<IConnection>().FirstOrDefault() as IComposable;
    }

    /// <summary>
    /// A null device is never of any family. Otherwise the decision is left to the factory's check
    /// on the connection component.
    /// </summary>
    public static bool IsCentaurusSpectrometer(ISpectrometerDevice dev)
    {
        if (dev == null) return false;
        return DriverComposableFactory.IsCentaurusComponent(GetConnectionComposable(dev));
    }

    public static bool IsMcs6xxSpectrometer(ISpectrometerDevice dev)
    {
        if (dev == null) return false;
        return DriverComposableFactory.IsMcs6xxComponent(GetConnectionComposable(dev));
    }

    public static bool IsTec5Spectrometer(ISpectrometerDevice dev)
    {
        if (dev == null) return false;
        return DriverComposableFactory.IsTec5Component(GetConnectionComposable(dev));
    }

    public static bool IsSimulationSpectrometer(ISpectrometerDevice dev)
    {
        if (dev == null) return false;
        return DriverComposableFactory.IsSimulationComponent(GetConnectionComposable(dev));
    }

    /// <summary>
    /// These settings come from the application controller and read false when no controller is
    /// set.
    /// </summary>
    public static bool AllowInternalRefWarnings => TestCenterTestManager.Instance.TestCenterApplicationController?.AllowInternalRefWarnings ?? false;
    public static bool AllowExternalRefWarnings => TestCenterTestManager.Instance.TestCenterApplicationController?.AllowExternalRefWarnings ?? false;
    public static bool TrackInternalRef => TestCenterTestManager.Instance.TestCenterApplicationController?.TrackInternalRef ?? false;

    /// <summary>
    /// A null device does nothing, and units that are not SpectralMeasurementUnitBase are skipped
    /// by the reset, push and pop helpers.
    /// </summary>
    public static void ResetPushedReferences(ISpectrometerDevice dev)
    {
        dev?.MeasurementUnits.OfType<SpectralMeasurementUnitBase>().ForEach(x => x.ResetPushedReferences());
    }

    public static void PushReferences(ISpectrometerDevice dev)
    {
        dev?.MeasurementUnits.ForEach(PushReferences);
    }

    public static void PushReferences(IMeasurementUnit smu)
    {
        if (smu is SpectralMeasurementUnitBase smuBase)
        {
            smuBase.PushReferences();
        }
    }

    public static void PopReferences(ISpectrometerDevice dev)
    {
        dev?.MeasurementUnits.ForEach(PopReferences);
    }

    public static void PopReferences(IMeasurementUnit smu)
    {
        if (smu is SpectralMeasurementUnitBase smuBase)
        {
            smuBase.PopReferences();
        }
    }

    /// <summary>
    /// External checks qualify Reference|External behaviors, internal checks _Drift|Internal. The
    /// stored references are rated against the unit's current parameters and the message is
    /// returned localized. The referencing service created here also becomes the current one that
    /// Cancel reaches.
    /// </summary>
    public static ToleranceLevel GetReferenceToleranceLevel(ISpectralMeasurementUnit smu, bool isExtern, out string detailedErrorMessage)
    {
        var upPara = smu.GetUnitParameter();
        var refType = isExtern ? ReferenceMeasurementType.Reference | ReferenceMeasurementType.External : ReferenceMeasurementType._Drift | ReferenceMeasurementType.Internal;

        var refSvc = GetReferencingService(null, new[] { smu }, out _);
        refSvc.Init();
        var behaviorList = refSvc.GetOperationBehaviorsForReferenceMeasurementType(smu, refType);

        ToleranceLevel tol = ReferencingServiceHelper.QualifySpectralReferenceResults(smu, behaviorList, refType,
            out _, out detailedErrorMessage, out _, out _, upPara);

        detailedErrorMessage = detailedErrorMessage?.Localize();
        return tol;
    }

    /// <summary>
    /// Each call builds a new TcReferencingService, named after its class when no name is given. It
    /// uses the located event manager or a fresh one, and replaces the stored current service so
    /// that Cancel acts on the latest.
    /// </summary>
    public static IReferencingService GetReferencingService(string serviceName, IEnumerable<IMeasurementUnit> measurementUnits, out IEventManager eventManager)
    {
        var inputManager = ServiceLocator.TryGet<InputManager>();
        eventManager = ServiceLocator.TryGet<IEventManager>();
        if (eventManager == null)
            eventManager = new EventManager();

        if (string.IsNullOrEmpty(serviceName))
            serviceName = nameof(TcReferencingService);

        _currentReferencingService = new TcReferencingService(serviceName, measurementUnits, eventManager, inputManager);
        return _currentReferencingService;
    }

    private static IReferencingService _currentReferencingService;
    /// <summary>
    /// Set by Cancel and checked in HandleReference just before a measurement would start. No
    /// method here sets it back to false.
    /// </summary>
    private static bool _isCancellationRequested;

    /// <summary>
    /// Wraps the single unit in an array for the overload below.
    /// </summary>
    public static bool EnsureReference(ISpectralMeasurementUnit smu, IUILink uiLink, ReferenceMeasurementType type, bool force, string resultFolder, string profile,
        out SpectralReferenceMeasurementResult result, TestBlockInfo tbi, bool? allowWarning, bool suppressInfoLog, out bool done)
    {
        return EnsureReference(new[] { smu }, uiLink, type, force, resultFolder, profile, out result, tbi, allowWarning, suppressInfoLog, out done);
    }

    /// <summary>
    /// Checks and, where needed, measures external and then internal references for the first unit.
    /// New references are saved and written to result files, and the filter changer, lamp
    /// verification and logging are put back afterwards. Returns false when the service fails to
    /// initialize, a reference is not accepted, or an exception occurs. done reports whether any
    /// measurement actually ran.
    /// </summary>
    public static bool EnsureReference(IEnumerable<ISpectralMeasurementUnit> smus, IUILink uiLink, ReferenceMeasurementType type, bool force, string resultFolder, string profile,
        out SpectralReferenceMeasurementResult result, TestBlockInfo tbi, bool? allowWarning, bool suppressInfoLog, out bool done)
    {
        var refSvc = GetReferencingService(null, smus, out IEventManager eventManager) as TcReferencingService;

        var tcTestManager = TestCenterTestManager.Instance;
        // The filter changer positions are captured here and restored in the finally block
        // whatever the outcome.
        var filterChangerPosBefore = TestEquipmentFilterChangerController.GetLastPositionsOfFilterChanger(tcTestManager.TestCenterApplicationController?.FilterChangers);
        // The filter changer manager is handed to the service only when the test block needs at
        // least one filter changer.
        if (TcFilterChangerManager.RequiredFilterChangers(tbi) > 0)
        {
            refSvc.FilterChangerManager = tcTestManager.TestCenterApplicationController?.FilterChangerManager;
        }

        result = null;
        done = false;
        bool isInternalTodo = false, isInternalDone = false, isExternalTodo = false, isExternalDone = false;
        bool internalRefDone = false, externalRefDone = false;
        // One UTC instant stamps all result files of this call. It is converted to local time for
        // the file name prefix.
        var inst = DateTime.UtcNow;

        // All units go to the service, but checks, saving and files use only the first. An empty
        // sequence makes smu null, and the next line throws outside the try block.
        var smu = smus.FirstOrDefault();
        var lastExtendedSwitchTimeSecondsBefore = smu.ReferenceVerification.VerifyExtendedLampSwitchTime;

        // The previous SkipInfo state is restored in the finally block. A null previous value
        // becomes false.
        var oldAppLogSkipInfo = App.CalrefenLoggingWrapper?.SkipInfo;
        try
        {
            if (suppressInfoLog && App.CalrefenLoggingWrapper != null)
                App.CalrefenLoggingWrapper.SkipInfo = true;

            // The handler forwards service warnings and errors to this class's log and is removed
            // again in the finally block.
            eventManager.SystemEvent += LogReferenceEvent;
            if (!refSvc.Init()) return false;

            var tcRefConditionProvider = refSvc?.GetTcReferenceConditionProvider();
            if (tcRefConditionProvider != null)
                tcRefConditionProvider.TransmissionWhiteMessage = tbi?.GetParameterValueAsString("msg_MaxRef");

            var listOpBehExt = refSvc.GetOperationBehaviorsForReferenceMeasurementType(smu, ReferenceMeasurementType.Reference | ReferenceMeasurementType.External);
            var listOpBeh = refSvc.GetOperationBehaviorsForReferenceMeasurementType(smu, ReferenceMeasurementType._Drift | ReferenceMeasurementType.Internal);
            // True when every internal behavior also appears in the external list. An external
            // measurement then already covers the internal one.
            var rtIntExtOpBehAreEqual = listOpBeh.TrueForAll(listOpBehExt.Contains);

            // Each flag pair selects one step. Example: type Reference|External|_Drift|Internal
            // runs both, while _Drift alone runs only the internal step.
            isExternalTodo = (type & (ReferenceMeasurementType.Reference | ReferenceMeasurementType.External)) != 0;
            isInternalTodo = (type & (ReferenceMeasurementType._Drift | ReferenceMeasurementType.Internal)) != 0;

            // When the filter changer can be used closed for this test block, extended lamp switch
            // verification is turned off for the run and restored in the finally block.
            if (TestCenterTestManager.Instance.TestCenterApplicationController?.FilterChangerManager.SupportsUsageClosed(tbi) ?? false)
            {
                smu.ReferenceVerification.VerifyExtendedLampSwitchTime = false;
                smu.ApplyParameter();
            }

            var handled = true;
            // External runs first. Internal runs only when external was not needed or was
            // accepted.
            if (isExternalTodo)
                handled = HandleReference(refSvc, smu, uiLink, listOpBehExt, true, force, allowWarning ?? AllowExternalRefWarnings, out isExternalDone, out externalRefDone, suppressInfoLog);

            if (handled && isInternalTodo)
            {
                // With matching behaviors, a forced external run makes the internal step only
                // check, so a second measurement happens only if the check fails.
                if (isExternalTodo && rtIntExtOpBehAreEqual)
                {
                    force = false;
                }

                handled = HandleReference(refSvc, smu, uiLink, listOpBeh, false, force, allowWarning ?? AllowInternalRefWarnings, out isInternalDone, out internalRefDone, suppressInfoLog);
            }

            // done is true as soon as a measurement ran, even if its result was rejected.
            done = internalRefDone || externalRefDone;
            if (!handled) return false;
        }
        catch (Exception)
        {
            // Any exception gives false. The result lookup, saving and cleanup in the finally
            // block still run.
            return false;
        }
        finally
        {
            try
            {
                // result is the first spectral reference result the service holds, whether or not
                // it was measured in this call.
                result = refSvc.GetReferences()?.OfType<ReferenceMeasurementResultBase>().OfType<SpectralReferenceMeasurementResult>().FirstOrDefault();
                // Saving and file output happen only when a new reference was accepted in this
                // call.
                if (isInternalDone || isExternalDone)
                {
                    SaveReferences(smu);

                    #region write ref spectra file

                    // Files are written only into an existing folder. A missing folder is skipped
                    // silently.
                    if (!string.IsNullOrEmpty(resultFolder) && Directory.Exists(resultFolder))
                    {
                        var refsPerSs = smu.GetReferencesAsSpectra();
                        var indicesSsS = GetSsIndices(smu, SpectralMeasurementChannelType.Reflection);
                        var indicesSsR = GetSsIndices(smu, SpectralMeasurementChannelType.Bypass);
                        var indicesSsT = GetSsIndices(smu, SpectralMeasurementChannelType.Transmission);
                        double[] wavelengths = smu.WavelengthArray;

                        var serial = smu.DeviceSerial;
                        var preFix = TcCenterTaskBase.GetResultFilenameNamePrefix(serial, inst.ToLocalTime(), profile);
                        bool supportsDark = smu.AvailableOperationBehavior.Contains(SpectralOperationBehavior.DarkMeasurementBehaviour);
                        bool supportsInternalRef = smu.AvailableOperationBehavior.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern);
                        var mergeWaves = new[] { smu.MergeWavelength };

                        if (isExternalDone)
                        {
                            uiLink?.ShowStatusMessage("SaveExternalRef");
                            // Arguments are positional: supportsDark fills SaveAdaptedRef's flag
                            // parameter, and the Bypass, Reflection and Transmission indices fill
                            // its three index parameters in that order. The minimum file is
                            // written only when the unit offers the internal maximum reference
                            // behavior.
                            if (supportsInternalRef)
                                SaveAdaptedRef(resultFolder + "\\" + preFix + "_MinRef_gross.dat", supportsDark, refsPerSs, ReferenceBufferIndex.InternalMinimum,
                                    wavelengths, indicesSsR, indicesSsS, indicesSsT, inst, serial, mergeWaves);
                            SaveAdaptedRef(resultFolder + "\\" + preFix + "_MaxRef_gross.dat", supportsDark, refsPerSs, ReferenceBufferIndex.External,
                                wavelengths, indicesSsR, indicesSsS, indicesSsT, inst, serial, mergeWaves);
                        }

                        // The third file is written after an external run, or after an internal
                        // one when TrackInternalRef is set. An internal run alone without tracking
                        // writes no file.
                        if (isExternalDone || TrackInternalRef)
                        {
                            uiLink?.ShowStatusMessage("SaveInternalRef");
                            SaveAdaptedRef(resultFolder + "\\" + preFix + "_DarkRef.dat", supportsDark, refsPerSs, ReferenceBufferIndex.Internal,
                                wavelengths, indicesSsR, indicesSsS, indicesSsT, inst, serial, mergeWaves);
                        }
                    }

                    #endregion

                    #region Show measurement parameters

                    ShowMeasParaAsStatusMessage(smu, uiLink, suppressInfoLog);

                    #endregion
                }

                // Puts back the lamp switch verification changed above, applying parameters only
                // when the value actually differs.
                if (smu.ReferenceVerification.VerifyExtendedLampSwitchTime != lastExtendedSwitchTimeSecondsBefore)
                {
                    smu.ReferenceVerification.VerifyExtendedLampSwitchTime = lastExtendedSwitchTimeSecondsBefore;
                    smu.ApplyParameter();
                }
            }
            catch (Exception ex)
            {
                // Errors while saving are logged rather than thrown, so the event handler, service
                // and filter changer cleanup below still runs.
                LogError(ex);
            }

            eventManager.SystemEvent -= LogReferenceEvent;
            if (refSvc != null)
            {
                // The service is de-initialized and disposed on every path, and the filter changer
                // returns to the positions captured at the start.
                refSvc.DeInit();
                refSvc.Dispose();
            }
            TestEquipmentFilterChangerController.SetPositionsOfFilterChanger(filterChangerPosBefore);
            if (App.CalrefenLoggingWrapper != null) App.CalrefenLoggingWrapper.SkipInfo = oldAppLogSkipInfo ?? false;
        }

        // Reached only when neither the early returns nor the catch left the method.
        return true;
    }

    /// <summary>
    /// Shows integration times with two decimals and averages per module, each joined with "/".
    /// Example: modules at 12.5 ms and 30 ms with averages 10 and 5 show "12.50/30.00" and "10/5".
    /// Units without SpectralUnitParameter show nothing.
    /// </summary>
    public static void ShowMeasParaAsStatusMessage(ISpectralMeasurementUnit smu, IUILink uiLink, bool suppressInfoLog = true)
    {
        var measParaBase = smu.GetUnitParameter();
        if (measParaBase is not SpectralUnitParameter measPara)
            return;

        var l = measPara.ModuleParameters;
        var strIntegS = string.Join("/", l.Select(x => x.IntegrationTime.Value.ToString("F2")));
        var strAvS = string.Join("/", l.Select(x => x.Average.Value.ToString()));
        uiLink?.ShowStatusMessage("DriftMeasPara{0}{1}".Localize().Format(strIntegS, strAvS), false);

        if (!suppressInfoLog)
            LogInfo("DriftMeasPara{0}{1}".Localize().Format(strIntegS, strAvS));
    }

    /// <summary>
    /// Ggf. vor der Messung warten, bis LampExtendedTime erreicht ist.
    /// </summary>
    /// <param name="smu"></param>
    /// <param name="uiLink"></param>
    /// <param name="forced"></param>
    /// <returns>Defined delay time in seconds</returns>
    public static int EnsureRequiredLampStabilizationTime(ISpectralMeasurementUnit smu, IUILink uiLink, bool forced = false)
    {
        // The configured delay is turned into whole seconds by integer division, so 2500 ms
        // becomes 2 s. There is no wait when this is zero or the unit does not verify extended
        // lamp switch time.
        var delayTimeTotal = GetMaxLampStabilisationTimeInMilliseconds(smu) / 1000;
        if (delayTimeTotal <= 0 || !smu.ReferenceVerification.VerifyExtendedLampSwitchTime)
            return 0;

        // An unforced call skips the wait when the filter changer can be used closed.
        // EnsureInitialization calls this with forced true, so it always reaches the time check.
        if (!forced)
        {
            var tcTestManager = TestCenterTestManager.Instance;
            if (tcTestManager.TestCenterApplicationController?.FilterChangerManager.SupportsUsageClosed() ?? false) return 0;
        }

        // With a stored switch time, the wait is that time minus now, rounded up, and it replaces
        // the configured delay. Example: 12.3 s ahead gives 13 s, while zero or past gives no
        // wait. With no stored time the full configured delay is used.
        var latestExtendedSwitchTimeUtc = GetMaxLastExtendedSwitchTimeUtc(smu);
        if (latestExtendedSwitchTimeUtc != null)
        {
            var now = DateTime.UtcNow;
            var timeSpanSinceClosing = latestExtendedSwitchTimeUtc.Value - now;
            if (timeSpanSinceClosing.TotalSeconds <= 0) return 0;

            delayTimeTotal = (int)Math.Ceiling(timeSpanSinceClosing.TotalSeconds);
        }

        var isCanceled = false;
        LogInfo($"Lamp stabilization time: {delayTimeTotal} s");
        // Waits in 1 s steps with progress. A false return from the UI stops the wait, a null
        // uiLink never does, and the planned total is returned even after a cancel.
        for (int delaySecond = 1; delaySecond <= delayTimeTotal && !isCanceled; delaySecond++)
        {
            var progressMessageKey = "LampStabilizationTimeSec";
            var progressMessagePart2 = new[] { delaySecond.ToString(), delayTimeTotal.ToString() };
            isCanceled = uiLink?.ShowProgressMessage(progressMessageKey, delaySecond * 100.0 / delayTimeTotal, delaySecond == 1, messageParameters: progressMessagePart2) == false;
            if (!isCanceled) Thread.Sleep(1000);
        }

        return delayTimeTotal;
    }

    /// <summary>
    /// Without force, the existing reference is rated first and measured only when it is not good
    /// enough. A measured result is accepted if it is Ok, or Warning while warnings are allowed.
    /// acceptedNewRef becomes true whenever a measurement returned, even when handleOK is false.
    /// </summary>
    private static bool HandleReference(IReferencingService rs, ISpectralMeasurementUnit smu, IUILink uiLink, List<SpectralOperationBehavior> listOpBeh, bool isExtern, bool force, bool allowWarning,
        out bool acceptedNewRef, out bool done, bool suppressInfoLog)
    {
        bool handleOK = true;
        var doReference = force;
        acceptedNewRef = false;
        done = false;

        if (!doReference)
        {
            var strMessageKey = isExtern ? "CheckExternalRef" : "CheckInternalRef";
            if (!suppressInfoLog)
                LogInfo(strMessageKey.Localize());

            var upPara = smu.GetUnitParameter();
            var refType = isExtern ? ReferenceMeasurementType.Reference | ReferenceMeasurementType.External : ReferenceMeasurementType._Drift | ReferenceMeasurementType.Internal;
            ToleranceLevel tol = ReferencingServiceHelper.QualifySpectralReferenceResults(smu, listOpBeh, refType, out _, out string errMsg, out _, out _, upPara);

            // Example: an Ok rating skips the measurement, and so does a Warning when warnings are
            // allowed. Any other rating triggers a new measurement.
            doReference = tol != ToleranceLevel.Ok && !(tol == ToleranceLevel.Warning && allowWarning);
            if (doReference)
            {
                if (tol == ToleranceLevel.Warning)
                    LogWarn("Reference must be refreshed for SN" + smu.DeviceSerial + " because of warning level: " + errMsg.Localize());
                else
                    LogWarn("Missing reference for SN" + smu.DeviceSerial + ": " + errMsg.Localize());
            }
            else if (!suppressInfoLog)
                LogInfo("Reference already available for SN" + smu.DeviceSerial);
        }

        if (doReference)
        {
            SpectralReferenceMeasurementResult referenceMeasurementResult;
            if (!suppressInfoLog)
            {
                var strMessageKey = isExtern ? "ExecExternalRef" : "ExecInternalRef";
                uiLink?.ShowStatusMessage(strMessageKey);
                LogInfo(strMessageKey.Localize());
            }

            // done is set before the cancellation check, so a cancelled call still reports that a
            // measurement was due.
            done = true;

            if (isExtern)
            {
                // Only external references wait for lamp stabilization, and this call is not
                // forced, so the filter changer rule applies.
                EnsureRequiredLampStabilizationTime(smu, uiLink, false);
            }

            if (_isCancellationRequested) return false;
            // The measurement is addressed by the unit's name. A result that is not a
            // SpectralReferenceMeasurementResult makes the next line throw, which EnsureReference
            // catches and turns into false.
            referenceMeasurementResult = isExtern
                ? rs.ExternalReference(smu.Name, ReferencingServiceExecutionContextFlags.Default) as SpectralReferenceMeasurementResult
                : rs.InternalReference(smu.Name, ReferencingServiceExecutionContextFlags.Default) as SpectralReferenceMeasurementResult;
            handleOK = referenceMeasurementResult!.ToleranceLevel == ToleranceLevel.Ok || (referenceMeasurementResult.ToleranceLevel == ToleranceLevel.Warning && allowWarning);
            acceptedNewRef = true;
            if (!handleOK)
            {
                if (referenceMeasurementResult.ToleranceLevel == ToleranceLevel.Warning)
                    LogError("Reference not available for SN" + smu.DeviceSerial + " because of Warning level: " + referenceMeasurementResult.DetailedError.Localize());
                else
                    LogError("Missing reference for SN" + smu.DeviceSerial + ": " + referenceMeasurementResult.DetailedError.Localize());
            }
            else if (!suppressInfoLog)
                LogInfo("Reference done successfully for SN" + smu.DeviceSerial);
        }

        return handleOK;
    }

    /// <summary>
    /// Only Error and Warning events are logged, localized. Events of other levels and events
    /// without a message are ignored.
    /// </summary>
    private static void LogReferenceEvent(object sender, SystemEventArgs args)
    {
        var evt = args.SystemEvent;
        if (!string.IsNullOrEmpty(evt.Message))
        {
            var locMsg = evt.Message.ToLocalizableText().Localize();
            if (evt.Type == LogLevel.Error)
                LogError(locMsg);
            else if (evt.Type == LogLevel.Warning)
                LogWarn(locMsg);
        }
    }

    /// <summary>
    /// Resets the power-on hours of every lamp that exposes operating hours, across all spectral
    /// units. Any exception is logged and gives false, and lamps reset before the failure stay
    /// reset.
    /// </summary>
    public static bool ResetLampCounters(ISpectrometerDevice dev)
    {
        try
        {
            var alc = dev.MeasurementUnits.OfType<SpectralMeasurementUnitBase>().Select(x => DeviceCtrlBase.CreateDeviceCtrl(x));
            foreach (var devlp in alc)
            {
                if (devlp != null)
                {
                    uint lampCount = devlp.GetLampNumb();
                    for (uint i = 0; i < lampCount; i++)
                    {
                        (devlp.GetContinousLamp(i) as ILampOperatingHours)?.SetPowerOnTimeInHours(0);
                    }
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            LogError(ex);
        }

        return false;
    }

    /// <summary>
    /// Returns hours truncated to int in unit order and then lamp order. Lamps without operating
    /// hours are skipped, so a list position need not match a lamp index. Exceptions propagate.
    /// </summary>
    public static List<int> GetLampCounters(ISpectrometerDevice dev)
    {
        var devRes = new List<int>();
        var alc = dev.MeasurementUnits.OfType<SpectralMeasurementUnitBase>().Select(x => DeviceCtrlBase.CreateDeviceCtrl(x));
        foreach (var devlp in alc)
        {
            if (devlp != null)
            {
                uint lampCount = devlp.GetLampNumb();
                for (uint i = 0; i < lampCount; i++)
                {
                    if (devlp.GetContinousLamp(i) is ILampOperatingHours loh)
                    {
                        int h = (int)loh.GetPowerOnTimeInHours();
                        devRes.Add(h);
                    }
                }
            }
        }

        return devRes;
    }

    /// <summary>
    /// Largest delay over all spectral units. Max throws on an empty sequence, so the device needs
    /// at least one spectral unit.
    /// </summary>
    public static int GetMaxLampStabilisationTimeInMilliseconds(ISpectrometerDevice dev)
    {
        return dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>().Select(x => GetMaxLampStabilisationTimeInMilliseconds(x)).Max();
    }

    /// <summary>
    /// Only switchable lamps without a shutter add their extended delay, others count as 0. The
    /// result is 0 when verification is off or there are no lamps. Example: lamps with 5000 ms and
    /// a shuttered lamp give 5000.
    /// </summary>
    public static int GetMaxLampStabilisationTimeInMilliseconds(ISpectralMeasurementUnit smu)
    {
        if (!smu.ReferenceVerification.VerifyExtendedLampSwitchTime) return 0;

        var list = new List<int>();
        var devlp = DeviceCtrlBase.CreateDeviceCtrl(smu);
        uint lampCount = devlp.GetLampNumb();
        if (lampCount <= 0) return 0;
        for (uint i = 0; i < lampCount; i++)
        {
            var lamp = devlp.GetContinousLamp(i);
            int timeInMs = lamp.LampIsSwitchable && !lamp.LampHasShutter ? (int)lamp.LampSwitchExtendedDelay : 0;
            list.Add(timeInMs);
        }

        return list.Max();
    }

    /// <summary>
    /// Latest stored switch time over all spectral units, or null when no unit reports one.
    /// </summary>
    public static DateTime? GetMaxLastExtendedSwitchTimeUtc(ISpectrometerDevice dev)
    {
        var list = dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>().Select(x => GetMaxLastExtendedSwitchTimeUtc(x)).Where(x => x != null).ToList();
        if (list.Count > 0)
            return list.Max();

        return null;
    }

    /// <summary>
    /// Considers only switchable lamps without a shutter that have a stored time. The result is
    /// null when there are no lamps or none qualifies.
    /// </summary>
    public static DateTime? GetMaxLastExtendedSwitchTimeUtc(ISpectralMeasurementUnit smu)
    {
        var list = new List<DateTime>();
        var devlp = DeviceCtrlBase.CreateDeviceCtrl(smu);
        uint lampCount = devlp.GetLampNumb();
        if (lampCount <= 0) return null;
        for (uint i = 0; i < lampCount; i++)
        {
            var lamp = devlp.GetContinousLamp(i);
            DateTime? timeUtc = lamp.LampIsSwitchable && !lamp.LampHasShutter ? lamp.LastExtendedSwitchTimeUtc : null;
            if (timeUtc != null)
                list.Add(timeUtc.Value);
        }

        return list.Count <= 0 ? null : list.Max();
    }

    public static bool GetWaveTraceInfo(ISpectrometerDevice dev, bool fromSavedReferences, out bool? supportsWaveTrace, out bool? detectWaveTrace, out double? waveTraceNominal,
        out double? waveTraceOrig, out double? waveTraceCurrent, out double? maxAllowedWavelengthShift, out double? maxAllowedWavelengthExtrapolation,
        out double? checkWavelengthToleranceOrig, out string serialPgs, out double? deriv2nd, out uint? average)
    {
        // Passes every output straight through from WaveTrace.GetWaveTraceInfo.
        return WaveTrace.GetWaveTraceInfo(dev, fromSavedReferences,
            out supportsWaveTrace, out detectWaveTrace, out waveTraceNominal, out waveTraceOrig, out waveTraceCurrent,
            out maxAllowedWavelengthShift, out maxAllowedWavelengthExtrapolation, out checkWavelengthToleranceOrig, out serialPgs, out deriv2nd, out average);
    }

    public static bool CheckWaveTraceDrift(ISpectrometerDevice dev, string dataFolder, out string caption, out string message)
    {
        // Caption and message always come from the drift check. An attached file is saved into
        // dataFolder under its own name before the success flag is returned.
        var result = CentaurusDeviceBase.CheckWavelengthDrift(dev);
        caption = result.Caption;
        message = result.Message;

        if (result.File is not null)
            result.File.Save(Path.Combine(dataFolder, result.File.Name));

        return result.IsSuccessful;
    }

    /// <summary>
    /// Tests the switch by setting ApplyWaveTrace to true and reading it back, then restores the
    /// old value. The return value is what the unit accepted. Units that are not
    /// SpectralMeasurementUnitBase report false with an old value of false.
    /// </summary>
    public static bool IsSwitchToWaveTracePossible(ISpectralMeasurementUnit smu, out bool oldApplyWaveTrace)
    {
        oldApplyWaveTrace = false;
        if (smu is SpectralMeasurementUnitBase smub)
        {
            oldApplyWaveTrace = smub.ApplyWaveTrace;
            smub.ApplyWaveTrace = true;
            bool newValue = smub.ApplyWaveTrace;
            smub.ApplyWaveTrace = oldApplyWaveTrace;
            return newValue;
        }

        return false;
    }

    /// <summary>
    /// Always returns the WavelengthShift state before the call. A null use only queries. The flag
    /// is changed and the parameters applied only when use differs from the current state. Example:
    /// current off and use true sets the flag and returns false.
    /// </summary>
    public static bool UseWaveTraceCompensationInMeasPara(ISpectralMeasurementUnit smu, bool? use = null)
    {
        if (smu.GetUnitParameter() is SpectralUnitParameter measPara)
        {
            var oldValue = (measPara.Compensations & ModuleCompensationFlags.WavelengthShift) != 0;
            if (use != null && oldValue ^ use.Value)
            {
                if (use.Value)
                    measPara.Compensations |= ModuleCompensationFlags.WavelengthShift;
                else
                    measPara.Compensations &= ~ModuleCompensationFlags.WavelengthShift;
                smu.SetUnitParameter(measPara);
                smu.ApplyParameter();
            }

            return oldValue;
        }

        return false;
    }

    private static NamedByteData SpectrumFileToAspectNamedByteData(string path)
    {
        // Loads only the first spectrum of the file and names the result after the file with the
        // extension ".dat".
        var specBtw = SpectralFileReadWriteExtensions.LoadFirstSpectrumFromFile(path);
        return SpectrumExtensions.SaveAsAspectNamedByteData(specBtw, Path.GetFileNameWithoutExtension(path) + ".dat");
    }

    /// <summary>
    /// Runs only when the external application's INI file exists in its folder under the app data
    /// directory. The device configuration replaces Config/TestCenter.oscx and its path is written
    /// into the INI under AspCalrefen/EquipmentPath. Devices that are not SpectrometerDeviceBase
    /// write nothing, and errors are logged as warnings.
    /// </summary>
    private static void SaveDeviceAsAspectConfig(ISpectrometerDevice dev)
    {
        try
        {
            var path = Path.Combine(FileSystemUtility.CalraLinAppDataFolder, "Aspect Plus");
            var pathIni = Path.Combine(path, "winasp.ini");
            if (File.Exists(pathIni))
            {
                if (dev is SpectrometerDeviceBase b)
                {
                    var nbd = b.StoreDeviceConfigurationToNamedByteData(null);
                    var pathOut = Path.Combine(path, "Config", "TestCenter.oscx");
                    if (File.Exists(pathOut))
                        File.Delete(pathOut);
                    nbd.Save(pathOut);

                    var wrapper = new IniFileWrapper(pathIni);
                    wrapper.WriteIniValue("AspCalrefen", "EquipmentPath", pathOut, System.Text.Encoding.UTF8);
                    LogInfo("Device saved as Aspect+ actual configuration in '" + pathOut + "'");
                }
            }
            else
            {
                LogInfo("Installation of Aspect+ not found. Saving of Aspect+ configuration not possible.");
            }
        }
        catch (Exception ex)
        {
            LogWarn(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Reads the device profile stored on the hardware.
    /// This function can be helpful for extracting important calibration data from a device ("template master") which should be transferred to other devices.
    /// </summary>
    public static NamedByteData LoadFactoryConfiguration(ISpectrometerDevice dev)
    {
        // De-initializes through DeInitDevice, which also saves references. It waits 10 s for the
        // handheld device type, then initializes once with certificate errors ignored and reads
        // the profile from the hardware. The previous certificate setting is restored in all
        // cases, and failures return null.
        var ignoreCertificateErrors = dev.IgnoreCertificateErrors;
        try
        {
            DeInitDevice(dev);
            if (dev is AuraHandheldNirDevice)
            {
                Thread.Sleep(10 * 1000);
            }
            dev.IgnoreCertificateErrors = true;
            EnsureInitialization(dev, 1);
            return dev.GetDeviceProfileOnHardware();
        }
        catch (Exception ex)
        {
            LogError(ex);
            return null;
        }
        finally
        {
            dev.IgnoreCertificateErrors = ignoreCertificateErrors;
        }
    }

    /// <summary>
    /// An unknown profile gives false. Switching profile deinitializes first, which saves the old
    /// profile's references. After that every spectral unit has its references and both
    /// certificates cleared and saved. The device stays initialized on that profile afterwards, and
    /// the init result is not checked.
    /// </summary>
    public static bool DeleteReferencesAndCertificatesInProfile(ProfiledDevice dev, string profileName)
    {
        if (!dev.ActiveProfileList.Contains(profileName))
            return false;

        if (dev.ActiveProfile != profileName)
        {
            if (IsInitialized(dev))
                DeInitDevice(dev);

            dev.ActiveProfile = profileName;
        }

        EnsureInitialization(dev, 1);
        foreach (var mu in dev.MeasurementUnits.OfType<SpectralMeasurementUnitBase>())
        {
            mu.ClearReferences();
            mu.MaximumCertificateData = null;
            mu.MinimumCertificateData = null;
            mu.SaveReferences();
        }

        return true;
    }

    /// <summary>
    /// Profile names are excluded by exact, case-sensitive equality. The result is always true, and
    /// the per-profile results are not checked.
    /// </summary>
    public static bool DeleteReferencesAndCertificatesInProfile(ProfiledDevice dev, IEnumerable<string> excludedProfileNames = null)
    {
        foreach (string profileName in dev.ActiveProfileList)
        {
            if (excludedProfileNames?.Any(n => object.Equals(n, profileName)) ?? false)
            {
                LogInfo("Resetting references is excluded for " + profileName);
                continue;
            }

            LogInfo("Resetting references of " + profileName + " ...");
            DeleteReferencesAndCertificatesInProfile(dev, profileName);
        }

        return true;
    }

    /// <summary>
    /// Needs an existing certificate file, otherwise it returns false. The device is
    /// de-initialized, switched to the profile, and each spectral unit gets the white certificate
    /// as its maximum certificate. Each unit is then initialized on its own, cleared, saved and
    /// de-initialized. A device that was initialized before is initialized again in the finally
    /// block unless forceDeInit is set, also after an early false.
    /// </summary>
    public static bool DeleteReferencesInProfileAndSetWhiteCertificate(ISpectrometerDevice dev, string profileName, string fileNameWhiteCertificate, bool forceDeInit)
    {
        if (string.IsNullOrWhiteSpace(fileNameWhiteCertificate) || !File.Exists(fileNameWhiteCertificate))
        {
            LogError("Invalid file name of white certificate: '" + fileNameWhiteCertificate + "' (DeleteReferencesInProfileAndSetWhiteCertificate)");
            return false;
        }

        var isInit = false;
        try
        {
            isInit = IsInitialized(dev);
            if (isInit) EnsureDeInitialization(dev);

            if (dev is ProfiledDevice p)
            {
                if (!p.ActiveProfileList.Contains(profileName))
                {
                    LogError($"Profile '{profileName}' not supported for '{dev.Name}' (DeleteReferencesInProfileAndSetWhiteCertificate)");
                    return false;
                }

                dev.ActiveProfile = profileName;
            }

            var nbd = SpectrumFileToAspectNamedByteData(fileNameWhiteCertificate);

            foreach (var mu in dev.MeasurementUnits)
            {
                if (mu is SpectralMeasurementUnitBase smu)
                {
                    smu.MaximumCertificateData = nbd;
                    smu.Init();
                    smu.ClearReferences();
                    smu.SaveReferences();

                    smu.DeInit();
                }
            }

            return true;
        }
        finally
        {
            if (!forceDeInit && isInit)
                EnsureInitialization(dev);
        }
    }

    /// <summary>
    /// The lamp handler is added on every call, and an already initialized device returns true
    /// right away, skipping the filter changer and lamp wait. Otherwise Init runs up to maxTry
    /// times with 2 s pauses. Example: maxTry 1 means one Init and no pause, while 5 means up to
    /// five Inits and 8 s of pauses.
    /// </summary>
    public static bool EnsureInitialization(ISpectrometerDevice dev, int maxTry = MaxInitTryDefault)
    {
        AddRemoveManualLampHandler(dev, true);

        if (IsInitialized(dev)) return true;

        dev.Init();

        for (var tryCount = 1; !IsInitialized(dev) && tryCount < maxTry; tryCount++)
        {
            Thread.Sleep(MaxInitDelay);
            dev.Init();
        }

        // Runs whether or not init succeeded. The device must have a spectral unit, and the forced
        // lamp wait runs without a UI and cannot be cancelled.
        var smu = dev?.MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
        EnsureFilterChangerDefaultPosition(smu.DefaultMeasuringBeamState);
        EnsureRequiredLampStabilizationTime(smu, null, true);

        return IsInitialized(dev);
    }

    /// <summary>
    /// A null device counts as de-initialized. While the device is still initialized, DeInitDevice
    /// runs up to maxTry + 1 times, each followed by a 2 s pause, so maxTry 5 allows six attempts.
    /// Any exception gives false.
    /// </summary>
    public static bool EnsureDeInitialization(ISpectrometerDevice dev, int maxTry = MaxDeInitTryDefault)
    {
        if (dev == null) return true;

        try
        {
            AddRemoveManualLampHandler(dev, false);
            for (var tryCount = 0; IsInitialized(dev) && (tryCount <= maxTry); ++tryCount)
            {
                DeInitDevice(dev);
                Thread.Sleep(MaxInitDelay);
            }

            return !IsInitialized(dev);
        }
        catch (Exception)
        {
            // Catch exception when device connection dropped accidently before
            return false;
        }
    }

    /// <summary>
    /// Without a filter changer manager, lamp handlers are neither added nor removed.
    /// </summary>
    private static void AddRemoveManualLampHandler(ISpectrometerDevice dev, bool add)
    {
        var filterChangerManager = TestCenterTestManager.Instance.TestCenterApplicationController?.FilterChangerManager;
        if (filterChangerManager != null)
        {
            foreach (var smu in dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>())
            {
                if (add)
                    smu.AddManualLampStateChangedHandler(filterChangerManager.ManualLampStateChangedHandler);
                else
                    smu.RemoveManualLampStateChangedHandler(filterChangerManager.ManualLampStateChangedHandler);
            }
        }
    }

    /// <summary>
    /// Open and Closed move the filter changer, and any other beam state leaves it where it is.
    /// </summary>
    private static void EnsureFilterChangerDefaultPosition(MeasuringBeamState defaultState)
    {
        if (defaultState == MeasuringBeamState.Open)
            TcFilterChangerManager.MoveToOpenPos();
        else if (defaultState == MeasuringBeamState.Closed)
            TcFilterChangerManager.MoveToFallbackClosePos();
    }
    /// <summary>
    /// A null device saves nothing. Each SpectralMeasurementUnitBase is saved through the overload
    /// below.
    /// </summary>
    public static void SaveReferences(ISpectrometerDevice spectrometerDevice)
    {
        var list = spectrometerDevice?.MeasurementUnits.OfType<SpectralMeasurementUnitBase>() ?? new List<SpectralMeasurementUnitBase>();
        foreach (SpectralMeasurementUnitBase smu in list)
        {
            SaveReferences(smu);
        }
    }

    /// <summary>
    /// Saves only initialized units. DetectWaveTrace is set to the unit's support so that wave
    /// trace data is synchronized from the references before saving, and the old value is restored
    /// afterwards. Errors are logged as warnings, not thrown.
    /// </summary>
    public static void SaveReferences(ISpectralMeasurementUnit smu)
    {
        var smuBase = smu as SpectralMeasurementUnitBase;
        var oldDetectWaveTrace = smu.DetectWaveTrace;
        try
        {
            if (IsInitialized(smu))
            {
                // Provide WaveTrace data for potential save
                smuBase.DetectWaveTrace = smuBase.SupportsWaveTrace;
                WaveTrace.SynchronizeCurrentWaveTraceFromReferences(smuBase, true);

                // Save spectrometer settings depending on measurement type
                smu.SaveReferences();
            }
        }
        catch (Exception ex)
        {
            // Catch exception if device connection dropped accidently before
            LogWarn(ex.Message);
        }
        finally
        {
            // Restore WaveTrace detection due to measurement type
            smuBase.DetectWaveTrace = oldDetectWaveTrace;
        }
    }

    /// <summary>
    /// Acts only on an initialized device. References are saved first unless the caller opts out,
    /// and the lamp handler is removed at the end.
    /// </summary>
    public static void DeInitDevice(ISpectrometerDevice spectrometerDevice, bool updateReferencesWithCurrent = true)
    {
        if (spectrometerDevice != null && IsInitialized(spectrometerDevice))
        {
            if (updateReferencesWithCurrent)
                SaveReferences(spectrometerDevice);

            spectrometerDevice.DeInit();
            if (IsInitialized(spectrometerDevice))
                spectrometerDevice.MeasurementUnits.All(x => x.DeInit());

            AddRemoveManualLampHandler(spectrometerDevice, false);
        }
    }

    /// <summary>
    /// Stops the referencing service currently in use and blocks any reference measurement that
    /// HandleReference would start later.
    /// </summary>
    public static void Cancel()
    {
        _isCancellationRequested = true;
        _currentReferencingService?.Cancel();
    }

    /// <summary>
    /// Returns the stored input manager, or the one found in the service locator when none is
    /// stored.
    /// </summary>
    public static IInputRequestManager InputManager => _inputManager ?? ServiceLocator.TryGet<InputManager>();

    #region Referenz spectra

    /// <summary>
    /// Builds up to three merged spectra, one per index group, in parameter order, and groups
    /// without indices are skipped. For the last group the buffer changes to ExternalMinimum when
    /// the flag is true and the buffer is not Internal. Example: the MaxRef file from
    /// EnsureReference reads External for the first two groups and ExternalMinimum for the third.
    /// </summary>
    public static void SaveAdaptedRef(string filename, bool supportsInternalRef, Spectrum[,] refsPerSs, ReferenceBufferIndex indexRef, double[] destX,
        int[] indicesSsR, int[] indicesSsT, int[] indicesSsB, DateTime timeStamp, string deviceSerial, double[] mergeWaves)
    {
        var listSpectra = new List<Spectrum>();
        var listInteg = new List<double>();
        var listAverage = new List<uint>();
        var listModuleNo = new List<string>();

        GetFullSpectrum(listSpectra, refsPerSs, indicesSsR, destX, listInteg, listAverage, listModuleNo, indexRef, mergeWaves);
        GetFullSpectrum(listSpectra, refsPerSs, indicesSsT, destX, listInteg, listAverage, listModuleNo, indexRef, mergeWaves);
        if (indexRef != ReferenceBufferIndex.Internal && supportsInternalRef)
            indexRef = ReferenceBufferIndex.ExternalMinimum;
        GetFullSpectrum(listSpectra, refsPerSs, indicesSsB, destX, listInteg, listAverage, listModuleNo, indexRef, mergeWaves);

        // Each merged spectrum contributes its first data row as one row of the file.
        var arrY = new double[listSpectra.Count][];
        for (int i = 0; i < arrY.Length; i++)
            arrY[i] = listSpectra[i].Data[0];

        SaveCyclesInFile(filename, arrY, destX, timeStamp, listInteg, listAverage, listModuleNo, deviceSerial, null, null, null);
    }

    public static void SaveCyclesInFile(string filename, double[][] valuesY, double[] valuesX,
        DateTime timeStamp, IEnumerable<double> arrInteg, IEnumerable<uint> arrAverage, IEnumerable<string> arrModuleNo, string deviceSerial,
        string infoShort, string infoLong, string yType)
    {
        // With no rows nothing is written. Otherwise every row shares valuesX and the given
        // timestamp.
        if (valuesY is not { Length: > 0 })
            return;

        var spectrum = new Spectrum(valuesY, valuesX);
        spectrum.TimeStamp = timeStamp;

        SaveCyclesInFile(filename, spectrum, arrInteg, arrAverage, arrModuleNo, deviceSerial, infoShort, infoLong, yType);
    }

    public static void SaveCyclesInFile(string filename, Spectrum spectrum, IEnumerable<double> arrInteg, IEnumerable<uint> arrAverage, IEnumerable<string> arrModuleNo,
        string deviceSerial, string infoShort, string infoLong, string yType)
    {
        if (spectrum == null)
            return;

        // Fills file metadata only where values are given, and always sets the origin with the
        // application version. Integration times use two decimals in invariant culture joined by
        // "/", so [12.5, 30] becomes "12.50/30.00". The file is saved in the remission reference
        // format.
        var metaDataSpectrum = new MetaDataSpectrum(spectrum);

        var metaDataBase = metaDataSpectrum.MetaDataBase;
        metaDataBase.Origin = "TestCenter V" + App.ApplicationInfo.FullVersion;
        if (deviceSerial != null)
            metaDataBase.SerialNumber = deviceSerial;
        if (infoLong != null)
            metaDataBase.InfoLong = infoLong;
        if (infoShort != null)
            metaDataBase.InfoShort = infoShort;
        if (arrInteg != null)
            metaDataBase.IntTimeAll = string.Join('/', arrInteg.Select(x => x.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)));
        if (arrAverage != null)
            metaDataBase.AverageAll = string.Join('/', arrAverage);
        if (arrModuleNo != null)
            metaDataBase.ModuleNumberAll = string.Join('/', arrModuleNo);
        if (yType != null)
            metaDataBase.YType = yType;

        metaDataSpectrum.SaveAsAspectFile(filename, AspectSubFormat.RemissionReference);
    }

    /// <summary>
    /// Merge the first spectrum of ReferenceBufferIndex indexRef from measurement units with indicesSs to one full spectrum.
    /// </summary>
    /// <returns>Merged spectrum</returns>
    public static Spectrum GetFullSpectrum(List<Spectrum> listSpectra, Spectrum[,] refsPerSs, int[] indicesSs,
        double[] valuesX, List<double> listInteg, List<uint> listAverage, List<string> listModuleNo, ReferenceBufferIndex indexRef, double[] mergeWaves)
    {
        // Returns null for no indices. Each index reads the spectrum at that source and buffer,
        // and the first module's integration time, average and serial go into the optional lists
        // (0 or null when missing). The spectra are merged onto valuesX and the result is appended
        // to listSpectra.
        if ((indicesSs?.Length ?? 0) <= 0)
            return null;

        var listSpectraToMerge = new List<Spectrum>();
        for (int i = 0; i < indicesSs.Length; i++)
        {
            int ss = indicesSs[i];
            var spectrum = refsPerSs[ss, (int)indexRef];
            listSpectraToMerge.Add(spectrum);

            var defaultModuleInformation = spectrum.ExtendedInfo?.ListMetaInfoModule?.FirstOrDefault();
            listInteg?.Add(defaultModuleInformation?.IntegTimeMs ?? 0);
            listAverage?.Add(defaultModuleInformation?.Average ?? 0);
            listModuleNo?.Add(defaultModuleInformation?.SerialNumber);
        }

        var fullSpecBtw = CombineSpectra(listSpectraToMerge, valuesX, out _, mergeWaves);
        listSpectra?.Add(fullSpecBtw);

        return fullSpecBtw;
    }

    public static Spectrum CombineSpectra(IEnumerable<Spectrum> src, double[] destX, out double[] arrIntegMs, double[] mergeWaves)
    {
        // Returns null for an empty source. The merged values get destX as axis and the first
        // spectrum's timestamp.
        var spectrum = src?.FirstOrDefault();
        arrIntegMs = null;
        if (spectrum == null)
            return null;

        return new Spectrum(CombineSpectraInternal(src, destX, out arrIntegMs, mergeWaves), destX, spectrum.TimeStamp);
    }

    public static double[] CombineSpectraInternal(IEnumerable<Spectrum> src, double[] destX, out double[] arrIntegMs, double[] mergeWaves)
    {
        // Takes the first wavelength row and first data row of each spectrum. The integration time
        // comes from each spectrum's first module information, with 0 when absent. The wavelengths
        // are prepared against destX and the merge wavelengths before the values are combined.
        var merger = new Merge(8, 0, 2);
        var arrX = src.Select(x => x.WavelengthArray.Data[0]).ToArray();
        var arrY = src.Select(x => x.Data[0]).ToArray();
        arrIntegMs = src.Select(x =>
        {
            var c = x.ExtendedInfo;
            var m = c?.ListMetaInfoModule?.FirstOrDefault()?.IntegTimeMs;
            return m ?? 0;
        }).ToArray();
        merger.PrepareWavelengths(arrX, mergeWaves, ref destX, false);
        return merger.CombineValues(arrY, null, null, out _, out _);
    }

    #endregion

    #region Logging

    /// <summary>
    /// Every log call goes through the wrapper, with this class's name as context unless the caller
    /// supplies one.
    /// </summary>
    private static string DefaultContext => nameof(TcHardwareDeviceManager);

    private static void LogInfo(string message, string context = null)
    {
        TcLog4NetWrapper.LogInfo(message, context ?? DefaultContext);
    }

    private static void LogWarn(string message, string context = null)
    {
        TcLog4NetWrapper.LogWarn(message, context ?? DefaultContext);
    }

    private static void LogError(string message, string context = null)
    {
        TcLog4NetWrapper.LogError(message, context ?? DefaultContext);
    }

    private static void LogError(Exception e, string context = null)
    {
        TcLog4NetWrapper.LogError(e, context ?? DefaultContext);
    }

    #endregion
}
