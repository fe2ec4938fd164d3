/*
 * Base for test-center tasks that obtain a spectrometer device and its equipment control, bring
 * the device up under a required profile, run reference and auto-integration measurements, convert
 * spectra and locate result and compensation files. UpdateDataContextWithSpectrometerDevice builds
 * the equipment from the test block configuration and stores device and equipment control together
 * in DataContext. GetDevice reuses that stored device, tries to create it through that method, or,
 * for developer tasks, builds and possibly simulates a device itself. IsInitializedWithProfile
 * returns false after selecting the needed profile, leaving the actual initialisation to
 * InitHardware. All dialogs and status messages go through UILink, which also serves as the task's
 * execution control.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using EvraFen.QualityData;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Compensation;
using CALREFEN.Referencing;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.ViewModel;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using CALREFEN.Driver.Actions;
using System.Windows;

namespace Tool.TestCenter.Workflow.Tasks
{
    public abstract class TcTaskRegistrar : TcTaskDataProviderSupport
    {
        protected TcTaskRegistrar() : base()
        {
        }

        /// <summary>
        /// Stores the UI link used for all dialogs and status messages; because
        /// TaskExecutionControl returns UILink, this also replaces the execution control.
        /// </summary>
        public void InitializeUiElements(IUILink uiLink)
        {
            UILink = uiLink;
        }
        /// <summary>
        /// Builds a fresh UILink around the given view model, which also becomes the new
        /// TaskExecutionControl.
        /// </summary>
        public void ResetUILinkExecutionControl(GenericTestCenterViewModel genericTestCenterViewModel)
        {
            UILink = new UILink(genericTestCenterViewModel);
        }

        public override IExecutionControl TaskExecutionControl => UILink;
        /// <summary>
        /// With no forced profile, the DataContext's active device profile is used, so callers that
        /// pass null initialise under whatever profile the context currently requests.
        /// </summary>
        protected void InitHardware(ISpectrometerDevice dev, string forcedProfile = null)
        {
            TcHardwareDeviceManager.InitHardware(dev, UILink, null, forcedProfile ?? DataContext.ActiveDeviceProfile);
        }

        /// <summary>
        /// Returns the device held in DataContext, otherwise tries to create it from the equipment
        /// configuration; only developer tasks get a locally created device of type T when that
        /// fails, everyone else gets null.
        /// </summary>
        protected ISpectrometerDevice GetDevice<T>() where T : ISpectrometerDevice
        {
            ISpectrometerDevice dev;
            // Short-circuit: the equipment configuration is only loaded, and the hardware
            // initialised, when no device is stored yet; on success the else branch picks up the
            // freshly stored device.
            if (DataContext.SpectrometerDevice == null && !UpdateDataContextWithSpectrometerDevice())
            {
                if (!UsedAsDeveloperTask)
                {
                    return null;
                }

                // The device is created through T's parameterless constructor, and its child
                // components must be built before any address or simulation check can use them.
                dev = Activator.CreateInstance<T>();
                dev.CreateChildComponents();
                // A simulated device counts as reachable without a ping; real devices get 2000 as
                // the ping timeout value.
                bool isDevSimulated = TcHardwareDeviceManager.IsSimulated(dev);
                bool isReachable = isDevSimulated || TcHardwareDeviceManager.Ping(dev.DeviceAddress, 2000);
                // For this one device type only, an unreachable device is tried once more at a
                // fixed fallback address before giving up on the hardware.
                if (!isReachable && dev.GetType() == typeof(RalsaRo3000Rev11Device))     
                {
                    dev.DeviceAddress = "192.168.0.100";
                    isReachable = TcHardwareDeviceManager.Ping(dev.DeviceAddress, 2000);
                }
                // An unreachable device is not rejected: it is turned into a simulated one so
                // developer tasks can still run without hardware.
                if (!isReachable)
                {
                    LogWarn($"Convert '{dev.Name}' with address '{dev.DeviceAddress}' to simulated device ...");
                    ConvertToSimulationContext.ConvertToSimulation(dev);
                    isDevSimulated = true;
                }

                // Simulated devices, whether configured that way or converted above, take the
                // simulated serial number from the test manager when one is set; otherwise their
                // serial stays as it was.
                if (isDevSimulated)
                {
                    string deviceSerialSim = TestCenterTestManager.Instance.HwDeviceSerialNumberSimulated;
                    if (!string.IsNullOrEmpty(deviceSerialSim))
                    {
                        TcHardwareDeviceManager.SetDeviceSerial(dev, deviceSerialSim);
                        LogInfo("Use serial number for device from TestCenter.ini: " + deviceSerialSim);
                    }
                }
            }
            else
            {
                dev = DataContext.SpectrometerDevice;
            }
            // Applied on both branches, so a device read back from DataContext gets the same limit
            // adaptation as a newly created one.
            TcHardwareDeviceManager.AdaptLimitsForSimulatedDev(dev);

            return dev;
        }
        /// <summary>
        /// Returns true only when the device is already initialised and, if a profile is requested,
        /// that profile is active; otherwise it sets the profile and returns false so the caller
        /// can initialise.
        /// </summary>
        protected bool IsInitializedWithProfile(ISpectrometerDevice dev, string forcedProfile = null)
        {
            string profile = forcedProfile ?? DataContext.ActiveDeviceProfile;

            // An unsupported profile is only logged; the code still goes on to assign it to the
            // device below.
            if (!string.IsNullOrEmpty(profile) && !dev.ActiveProfileList.Contains(profile))
            {
                string error = $"Device '{dev.ComposableType}' does not support profile '{profile}'";
                LogError(error);
            }

            bool isInitialized = TcHardwareDeviceManager.IsInitialized(dev);

            // With no profile requested, only the initialisation state matters.
            if (string.IsNullOrEmpty(profile))
            {
                return isInitialized;
            }

            if (isInitialized)
            {
                if (TcHardwareDeviceManager.IsRequiredProfileActive(dev, profile))
                {
                    return true;
                }

                // A device initialised under a different profile is de-initialised before the
                // profile is switched, so the next InitHardware starts from an uninitialised
                // device.
                dev.DeInit();
            }

            dev.ActiveProfile = profile;
            return false;
        }

        ///<summary>
        ///EquipmentControl refers always to the same device as SpectrometerDevice
        ///if not an error is generated and false is returned
        ///</summary> 
        protected bool UpdateDataContextWithSpectrometerDevice(bool initHw = true)
        {
            // Both references are cleared first, so every failing return below leaves DataContext
            // with neither a device nor an equipment control, never a mismatched pair.
            DataContext.EquipmentControl = null;
            DataContext.SpectrometerDevice = null;

            bool useSimConf = false;
            TestCenterTestManager tm = TestCenterTestManager.Instance;
            string eqPath = GetEquipmentPathFromTestblock();
            // A missing configuration entry is an error, but when simulation is mandatory and a
            // simulated configuration is set, that configuration is used instead and marked via
            // useSimConf.
            if (eqPath == null)
            {
                LogError("Fehlender Konfigurationseintrag für 'ConfigXML' in testblock");
                if (tm.HwDeviceMustBeSimulated && !string.IsNullOrEmpty(tm.HwDeviceOscxConfigSimulated))
                {
                    eqPath = tm.HwDeviceOscxConfigSimulated;
                    LogInfo("Fallback to simulation configuration '" + tm.HwDeviceOscxConfigSimulated + "'");
                    useSimConf = true;
                }
                else
                {
                    return false;
                } 
            }
                
            // One call yields both the equipment control and its spectrometer device; on failure
            // the error text and its parameters are logged as a localizable message.
            if (!TcHardwareDeviceManager.CreateEquipment(eqPath, UILink, null,
                out IEquipmentControl equipmentControl,
                out ISpectrometerDevice spectrometerDevice,
                out string errorMsg,
                out string[] msgParam))
            {
                LogError(new LocalizableText(errorMsg, msgParam));
                return false;
            }

            try
            {
                string forcedProfile = DataContext.ActiveDeviceProfile;
                // The context's profile is applied before InitHardware so initialisation runs
                // under it; the comparison ignores case, so a profile differing only in letter
                // case is not reassigned.
                if (!string.IsNullOrEmpty(forcedProfile))
                {
                    if (!spectrometerDevice.ActiveProfileList.Contains(forcedProfile))
                    {
                        string error = $"Device in '{eqPath}' does not support profile '{forcedProfile}'";
                        LogError(error);
                    }
                    else if (string.Compare(forcedProfile, spectrometerDevice.ActiveProfile, true) != 0)
                    {
                        LogInfo("Set profile '" + forcedProfile + "'in " + spectrometerDevice.ComposableType);
                        spectrometerDevice.ActiveProfile = forcedProfile; 
                    }
                }

                // InitHardware gets null here and falls back to DataContext.ActiveDeviceProfile,
                // the same profile checked just above; callers pass initHw false to skip
                // initialisation.
                if (initHw) InitHardware(spectrometerDevice, null); 
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
                return false;
            } 

            // The simulated serial number is applied only when the simulation configuration
            // fallback was used, not for a regular configuration path.
            if (useSimConf)
            {
                string deviceSerialSim = tm.HwDeviceSerialNumberSimulated;
                if (!string.IsNullOrEmpty(deviceSerialSim))
                {
                    TcHardwareDeviceManager.SetDeviceSerial(spectrometerDevice, deviceSerialSim);
                    LogInfo("Use serial number for device from TestCenter.ini: " + deviceSerialSim);
                }
            }
            // Both values are stored together only after all steps succeeded.
            DataContext.EquipmentControl = equipmentControl;
            DataContext.SpectrometerDevice = spectrometerDevice;
            return true;
        }
        /// <summary>
        /// Maps ok to Success or Abort, shows the results when failing or when forceShow is set,
        /// turns a Button2 answer into Retry, and saves the quality data unless a retry was chosen.
        /// </summary>
        public static TcTaskResult ShowAndSaveResult(IQualityDataStore qds, ITestData testData, bool ok, IUILink uiLink, bool forceShow, bool allowRetry,
            string errorString = null, ErrorDisplayType errorDisplayType = ErrorDisplayType.Error)
        {
            try
            {
                TcTaskResult res = ok ? TcTaskResult.Success : TcTaskResult.Abort;
                if (!ok || forceShow)
                {
                    ButtonResult ret;
                    UserMessageType msgType = allowRetry ? UserMessageType.OkRetry : UserMessageType.Ok;
                    if (testData != null)
                    {
                        LazyLocalizationString locErrorString = (errorString == null) ? null : new LazyLocalizationString(errorString.Localize());
                        // Without a UI link the dialog is skipped and Button1 is assumed, so the
                        // result cannot become Retry.
                        ret = uiLink?.ShowTestSpecTestData(testData, "Ergebnisse", msgType, locErrorString, errorDisplayType) ?? ButtonResult.Button1;
                    }
                    else
                    {
                        ret = uiLink?.ShowUserMessage("TestResultsNotAvailable", "", msgType) ?? ButtonResult.Button1; 
                    }
                    if (ret == ButtonResult.Button2)
                    {
                        res = TcTaskResult.Retry;
                    }
                }
                // Saving is skipped on Retry, so the data is only written once the test is
                // finished; a null store is never saved.
                if (res != TcTaskResult.Retry && qds != null)
                {
                    uiLink?.ShowStatusMessage("ActionSaving", true);
                    SaveQualityDataStore(qds);
                }
                return res;
            }
            finally
            {
                uiLink?.ShowStatusMessage("", false);
            }
        }


        /// <summary>
        /// Makes sure an internal reference exists, measuring it if needed or when force is set,
        /// and splits the returned spectra into a dark scan and an internal maximum scan per
        /// measurement unit.
        /// </summary>
        protected bool UpdateInternalRef(ISpectralMeasurementUnit smu, bool force, out ChannelScan dark, out ChannelScan internMax, out bool done, bool suppressInfoLog = false)
        {
            dark = null;
            internMax = null;
            TcHardwareDeviceManager.EnsureReference(smu, UILink, ReferenceMeasurementType.InternalReference, force, null, null,
                                                out SpectralReferenceMeasurementResult res, DataContext.GetCurrentTestBlock(), true, suppressInfoLog, out done);
            // A true return only means a result object came back; dark or internMax can still be
            // null when no spectrum of that kind was contained.
            if (res != null)
            {
                Guid smuId = smu.UniqueID;
                string smuName = smu.Name;
                Spectrum spec;
                SpectralChannelData chn;
                foreach (IResult r in res.Results)
                {
                    if (r.ResultType == ResultType.Spectrum)
                    {
                        spec = r.Value as Spectrum;
                        if (spec == null) continue;
                        if (spec.ExtendedInfo.OperationBehaviour == SpectralOperationBehavior.DarkMeasurementBehaviour)
                        {
                            chn = new SpectralChannelData(smuId, smuName, spec);
                            // The first matching spectrum creates the ChannelScan and later ones
                            // are appended as further channels, so a unit with two spectra of one
                            // kind yields one scan holding two channels.
                            if (dark == null)
                            {
                                dark = new ChannelScan(smuId, smuName, chn);
                            }
                            else
                            {
                                dark.Add(chn);
                            }
                        }
                        else if (spec.ExtendedInfo.OperationBehaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
                        {
                            chn = new SpectralChannelData(smuId, smuName, spec);
                            if (internMax == null)
                            {
                                internMax = new ChannelScan(smuId, smuName, chn);
                            }
                            else
                            {
                                internMax.Add(chn);
                            }
                        }
                    }
                }
            }
            return res != null;
        }

        /// <summary>
        /// Same pattern as UpdateInternalRef, but for the calibration reference, sorting its
        /// spectra into minimum and maximum scans.
        /// </summary>
        protected bool UpdateExternalRef(ISpectralMeasurementUnit smu, bool force, out ChannelScan min, out ChannelScan max, out bool done, bool suppressInfoLog = false)
        {
            min = null;
            max = null;

            TcHardwareDeviceManager.EnsureReference(smu, UILink, ReferenceMeasurementType.CalibrationReference, force, null, null,
                                                out SpectralReferenceMeasurementResult res, DataContext.GetCurrentTestBlock(), true, suppressInfoLog, out done);
            if (res != null)
            {
                Guid smuId = smu.UniqueID;
                string smuName = smu.Name;
                foreach (IResult r in res.Results)
                {
                    if (r.ResultType == ResultType.Spectrum)
                    {
                        if (!(r.Value is Spectrum spec)) continue;
                        if (spec.ExtendedInfo.OperationBehaviour == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
                        {
                            SpectralChannelData chn = new SpectralChannelData(smuId, smuName, spec);
                            if (min == null)
                            {
                                min = new ChannelScan(smuId, smuName, chn);
                            }
                            else
                            {
                                min.Add(chn);
                            }
                        }
                        else if (spec.ExtendedInfo.OperationBehaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
                        {
                            SpectralChannelData chn = new SpectralChannelData(smuId, smuName, spec);
                            if (max == null)
                            {
                                max = new ChannelScan(smuId, smuName, chn);
                            }
                            else
                            {
                                max.Add(chn);
                            }
                        }
                    }
                }
            }
            return res != null;
        }

        protected void ShowMeasParaAsStatusMessage(ISpectralMeasurementUnit smu, bool suppressInfoLog = true)
        {
            TcHardwareDeviceManager.ShowMeasParaAsStatusMessage(smu, UILink, suppressInfoLog);
        }

        public IUILink UILink { get; set; }

        /// <summary>
        /// A given serial selects a fixed temp folder named after that serial; otherwise the
        /// workflow controller's device result directory is used. A missing non-empty directory is
        /// created first.
        /// </summary>
        public static string GetHwDeviceDependentResultDir(string deviceSerial = null)
        {
            string resultDir;
            if (!String.IsNullOrEmpty(deviceSerial))
            {
                resultDir = @"c:\temp\" + deviceSerial;
            }
            else
            {
                resultDir = TestCenterTestManager.Instance.GetWorkflowController().GetHwDeviceDependentResultDir();
            }
            if (!string.IsNullOrEmpty(resultDir))
            {
                if (!Directory.Exists(resultDir))
                {
                    Directory.CreateDirectory(resultDir);
                }
            }
            return resultDir;
        }


        /// <summary>
        /// Searches Cassettes below the given or global result root for compensation files of this
        /// device and module, and returns the full path of the one with the latest time stamp, or
        /// null.
        /// </summary>
        public static string GetPathForGeneralCompensation(string deviceMaterialNo, string deviceSerial, string moduleSerial, string rootDir = null)
        {
            if (String.IsNullOrEmpty(deviceMaterialNo) || String.IsNullOrEmpty(deviceSerial) || String.IsNullOrEmpty(moduleSerial))
            {
                return null;
            }
            // Leading zeros are stripped here and re-allowed in the regexes through [0]*, so a
            // serial 123 still matches a folder named 000123 and file names with any zero padding.
            deviceSerial = deviceSerial.TrimLeadingZeros();
            moduleSerial = moduleSerial.TrimLeadingZeros();

            // Only files whose name carries a time stamp of the form yyyyMMdd-HHmmss starting with
            // 202 to 209 are considered, for example "..._CalrefenCompensation_20230115-143000.dat".
            string regexFilePattern = @$"(?i)^[0]*{deviceSerial}_[0]*{moduleSerial}_.*_(CalrefenCompensation|correction)_(?'DateTime'20[2-9]\d[0-1]\d[0-3]\d-[0-2]\d[0-6]\d[0-6]\d).dat";
            Regex regexDateTime = new Regex(regexFilePattern);   
            string devSerPattern = @"(?i)^[0]*" + deviceSerial;
            Regex regexMatchDeviceSer = new Regex(devSerPattern);

            // These wildcard patterns only narrow the file enumeration; the regex above then
            // decides whether a file counts and supplies its time stamp.
            string filePattern = $"*{deviceSerial}_*{moduleSerial}_*_CalrefenCompensation_*.dat";
            string filePatternOldVersion = $"*{deviceSerial}_*{moduleSerial}_*_correction_*.dat";

            // Although named oldestValidTime, this holds the latest time stamp accepted so far,
            // starting from DateTime.MinValue so the first valid file always wins.
            DateTime oldestValidTime = DateTime.MinValue;
            string foundFileName = null;

            var cassettesDir = new DirectoryInfo(Path.Combine(rootDir ?? TestCenterTestManager.Instance.GetResultDirGlobal(), "Cassettes"));
            if (!cassettesDir.Exists) 
            {
                return null;
            } 
            foreach (var searchMatNoDirInfo in cassettesDir.EnumerateDirectories(deviceMaterialNo + "*", SearchOption.TopDirectoryOnly))
            {
                // The glob lets any prefix precede the serial, and the regex then admits only
                // zeros there, so for serial 123 the folder 00123 is searched while A123 is
                // skipped.
                foreach (var serNoDirInfo in searchMatNoDirInfo.EnumerateDirectories("*" + deviceSerial, SearchOption.TopDirectoryOnly))
                {
                    if (!regexMatchDeviceSer.Match(serNoDirInfo.Name).Success) continue;
                    // Files in the current and the older correction naming compete in the same
                    // way, so the newest time stamp wins regardless of naming.
                    foreach (var fi in serNoDirInfo.EnumerateFiles(filePattern, SearchOption.TopDirectoryOnly))
                    {
                        UpdateOldestFileAndDate(fi, regexDateTime, ref oldestValidTime, ref foundFileName);
                    }
                    foreach (var fi in serNoDirInfo.EnumerateFiles(filePatternOldVersion, SearchOption.TopDirectoryOnly))
                    {
                        UpdateOldestFileAndDate(fi, regexDateTime, ref oldestValidTime, ref foundFileName);
                    }
                }
            }

            return foundFileName;
        }     

        /// <summary>
        /// Replaces the current best file when the name matches and its time stamp parses and is
        /// strictly later; for equal stamps the file found first is kept. Returns whether it
        /// replaced.
        /// </summary>
        private static bool UpdateOldestFileAndDate(FileInfo fi, Regex regexDateTime, ref DateTime oldestValidTime, ref string foundFileName)
        {
            var m = regexDateTime.Match(fi.Name);
            if (!m.Success) return false;

            // The regex only limits the digit ranges, so a stamp like month 19 matches but fails
            // this exact parse and the file is ignored.
            if (DateTime.TryParseExact(m.Groups["DateTime"].Value, "yyyyMMdd-HHmmss", null, System.Globalization.DateTimeStyles.None, out DateTime dt))
            {
                if (dt > oldestValidTime)
                {
                    foundFileName = fi.FullName;
                    oldestValidTime = dt;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same search as for the general compensation, but below Moduls, keyed by module material
        /// number and serial, and with the time stamp sitting between the serial and the fixed name
        /// ending.
        /// </summary>
        public static string GetPathForDirectedStraylight(string moduleMaterialNo, string moduleSerial, string rootDir = null)
        {

            if (String.IsNullOrEmpty(moduleMaterialNo) || String.IsNullOrEmpty(moduleSerial))
            {
                return null;
            }
            moduleSerial = moduleSerial.TrimLeadingZeros();

            string regexFilePattern = @$"(?i)^{moduleMaterialNo} M[0]*{moduleSerial} (?'DateTime'20[2-9]\d[0-1]\d[0-3]\d-[0-2]\d[0-6]\d[0-6]\d) Compensation DirectSL.dat";
            Regex regexDateTime = new Regex(regexFilePattern);             
            string serPattern = @"(?i)^[0]*" + moduleSerial;
            Regex regexMatchSer = new Regex(serPattern);

            string filePattern = moduleMaterialNo + " M*" + moduleSerial + " *Compensation DirectSL.dat"; 

            DateTime oldestValidTime = DateTime.MinValue;
            string foundFileName = null;

            var modulsDir = new DirectoryInfo(Path.Combine(rootDir ?? TestCenterTestManager.Instance.GetResultDirGlobal(), "Moduls"));
            if (!modulsDir.Exists) 
            {
                return null;
            } 
            foreach (var searchMatNoDirInfo in modulsDir.EnumerateDirectories(moduleMaterialNo + "*", SearchOption.TopDirectoryOnly))
            {
                foreach (var serNoDirInfo in searchMatNoDirInfo.EnumerateDirectories("*" + moduleSerial, SearchOption.TopDirectoryOnly))
                {
                    if (!regexMatchSer.Match(serNoDirInfo.Name).Success) continue;
                    foreach (var fi in serNoDirInfo.EnumerateFiles(filePattern, SearchOption.TopDirectoryOnly))
                    {
                        var m = regexDateTime.Match(fi.Name);
                        if (m.Success && DateTime.TryParseExact(m.Groups["DateTime"].Value, "yyyyMMdd-HHmmss", null, System.Globalization.DateTimeStyles.None, out DateTime dt))
                        {
                            if (dt > oldestValidTime)
                            {
                                foundFileName = fi.FullName;
                                oldestValidTime = dt;
                            }
                        }
                    }
                }
            }
            return foundFileName;
        }     

        /// <summary>
        /// Runs auto integration on every spectral measurement unit without stopping at a failure,
        /// so all units get a try; false when the device is null or any unit failed.
        /// </summary>
        protected bool DoAutoInteg(ISpectrometerDevice dev)
        {
            if (dev == null) { return false; }
            bool ok = true;
            foreach (var smu in dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>())
            {
                if (!DoAutoInteg(smu)) ok = false;
            }
            return ok;
        }
        /// <summary>
        /// Repeats the integration time determination for as long as the user answers a failure
        /// with retry; only return code 1 counts as success.
        /// </summary>
        protected bool DoAutoInteg(ISpectralMeasurementUnit smu)
        {
            int ret;
            bool repeat;
            do
            {
                repeat = false;
                UILink.ShowStatusMessage("AutoIntegMessage", true);
                ret = TcHardwareDeviceManager.DetermineIntegrationTimes(smu);
                if (ret != 1)
                {
                    string caption = "Fehler Integrationszeitbestimmung";
                    string msg = $"Code {ret}";
                    // Known failure codes get their own message text, any other code is shown just
                    // as its number.
                    if (ret == 0) msg = "keine Änderung der Aussteuerung des Signals (Code " + ret.ToString() + ")";
                    else if (ret == -2) msg = "Aussteuerung des Signals zu groß (Code " + ret.ToString() + ")";
                    else if (ret == -3) msg = "Aussteuerung des Signals zu klein (Code " + ret.ToString() + ")";
                    else if (ret == -4) msg = "Signal ist zu instabil (Code " + ret.ToString() + ")";
                    else if (ret == -5) msg = "Zeitüberschreitung (Code " + ret.ToString() + ")";
                    LogError(msg);
                    repeat = (UILink.ShowUserMessage(caption, msg, UserMessageType.OkRetry) == ButtonResult.Button2);
                }
            } while (repeat);
            return ret == 1;
        }

        protected Spectrum GetNormalizedSpectrum(ChannelScan ch, bool inAbsorbance = false)
        {
            // Only the first channel's spectrum of the scan is used; a null scan or missing data
            // passes null on, which is returned unchanged.
            return GetNormalizedSpectrum(ch?.GetSpectralChannelDataArray()?.Select(x => x.Data).ToArray()?.FirstOrDefault(), inAbsorbance);
        }
        protected Spectrum GetNormalizedSpectrum(Spectrum sample, bool inAbsorbance = false)
        {
            if (sample == default) return default;
            // For absorbance, transmission-type spectra are converted directly, while R and
            // Relative are first divided by 100, e.g. a reading of 50 becomes 0.5 before the
            // conversion.
            if (inAbsorbance)
            {
                switch (sample.Type)
                {
                    case SpectrumType.Absorbance: break;
                    case SpectrumType.Absolute: break;
                    case SpectrumType.T:
                    case SpectrumType.Energy:
                        DecadicAbsorbance.Calculate(sample, true);
                        sample.Type = SpectrumType.Absorbance;
                        break;
                    case SpectrumType.R:
                    case SpectrumType.Relative:
                        sample /= 100d;
                        DecadicAbsorbance.Calculate(sample, true);
                        sample.Type = SpectrumType.Absorbance;
                        break;
                    default:
                        LogWarn($"Unsupported spectrum type for conversion in absorbance: '{sample.Type}'");
                        sample = null;
                        break;
                } 
            }
            else
            {
                // For reflection, T and Energy are multiplied by 100, e.g. 0.5 becomes 50, and
                // relabelled R or Relative; unsupported types yield null after a warning.
                switch (sample.Type)
                {
                    case SpectrumType.T:
                        sample *= 100d;
                        sample.Type = SpectrumType.R;
                        break;
                    case SpectrumType.Energy:
                        sample *= 100d;
                        sample.Type = SpectrumType.Relative;
                        break;
                    case SpectrumType.R:
                    case SpectrumType.Relative:
                    case SpectrumType.Absolute:
                        break;
                    default:
                        LogWarn($"Unsupported spectrum type for conversion in reflection: '{sample.Type}'");
                        sample = null;
                        break;
                } 
            }
            return sample;
        }

    }
}
