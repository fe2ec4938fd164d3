/*
 * Static helpers on the spectrometer base class fall into three groups. The first shows modal
 * dialogs through the IInputRequestManager from ServiceLocator: prompts, OK/Cancel, folder
 * browsing, message boxes and a busy dialog with a cancel button. The second writes spectra or
 * result text into the temp folder and finds extremes in jagged arrays. The third runs
 * configuration actions on hardware, each returning a ComposableActionResult. The load, save,
 * prepare and delete actions share one sequence: check that the first measurement unit exists and
 * is enabled, save IgnoreCertificateErrors and CheckProfileCompatibility, override them, Init, do
 * the work, then restore both flags and DeInit in a finally block. The Select* variants let the
 * user pick an .oscx file, require exactly one device of the same runtime type in it, and delegate
 * with ask set to false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Extensions;
using CALREFEN.Interface;
using CALREFEN.UI;

namespace CALREFEN.Driver.Spectrometer
{
    using static CALREFEN.Common.Data.OperationBehaviourMapping;

    public abstract partial class SpectrometerDeviceBase : DeviceBase, ISpectrometerDevice
    {
        /// <summary>
        /// Does nothing itself; initialisation is left to DeviceBase and the field initialisers in
        /// this class.
        /// </summary>
        protected SpectrometerDeviceBase()
        {
        }

        /// <summary>
        /// One field of a GetInputs dialog. Prompt is the key used to find the answer in the
        /// response, and Value serves as both the default shown to the user and the slot that
        /// receives the entered text.
        /// </summary>
        public class InputRequest
        {
            public InputRequest(string prompt, string value, string description = "")
            {
                Prompt = prompt;
                Value = value;
                Description = description;
            }

            public string Prompt { get; set; }
            public string Value { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// Ordered by Increment alone, so sorting a list of these arranges them by step number no
        /// matter what Values or ValuesNir hold.
        /// </summary>
        public class PosResult : IComparable
        {
            public double[] Values;
            public double[] ValuesNir;
            public int Increment;

            public int CompareTo(object obj)
            {
                if (obj is PosResult other)
                {
                    return (Increment.CompareTo(other.Increment));
                }

                // Any object that is not a PosResult, including null, makes this instance sort
                // after it.
                return 1;
            }
        }


        /// <summary>
        /// Shows one dialog with a string field per request and blocks until it is answered or
        /// autoCloseInSeconds elapses (default 3600 s, one hour). It returns true only for a
        /// non-null, non-cancelled response, and only in that case are the Value properties
        /// overwritten with what was entered.
        /// </summary>
        public static bool GetInputs(
            string title,
            IList<InputRequest> listInputs, double autoCloseInSeconds = 3600.0)
        {
            // A null or empty list returns false without showing any dialog.
            if (listInputs is null || listInputs.Count is 0)
            {
                return false;
            }

            var inputRequestManager = ServiceLocator.Get<IInputRequestManager>();
            var cancellationTokenSource = new CancellationTokenSource();
            var ts = TimeSpan.FromSeconds(autoCloseInSeconds);
            var description = new InputResultDescriptionCollection();
            
            foreach (var input in listInputs)
            {
                // Each field gets a fresh Guid, but answers are matched back by prompt text, so
                // prompts should be distinct within one call.
                description.Add(new InputResultDescription(input.Prompt, InputResultType.String, Guid.NewGuid())
                                { DefaultValue = input.Value, Description = input.Description });
            }

            var request = new InputDialogRequest(null, title, "", description, InputRequestScope.Global);
            // Blocks the calling thread until the response arrives or the timeout passes.
            var response = (InputDialogResponse)inputRequestManager.RequestAndWaitForResponse(request, ts, cancellationTokenSource.Token);
            var ok = !(response is null) && !response.IsCancelled;

            if (ok)
            {
                // For each request, the response is scanned for the entry whose key equals the
                // prompt. Requests with no matching key keep their default Value. Requests that
                // share a prompt all receive the first matching answer.
                for (int i = 0; i < listInputs.Count; i++)
                {
                    InputRequest input = listInputs[i];

                    foreach (var kvp in response.Inputs)
                    {
                        if(kvp.Key != input.Prompt)
                        {
                            continue;
                        }

                        // Direct cast: the response value is expected to be a string, matching the
                        // InputResultType.String set above.
                        input.Value = (string)kvp.Value;
                        break;
                    }
                }
            }

            return ok;
        }
        

        /// <summary>
        /// Shows a message with OK and Cancel buttons and returns true only when a response arrives
        /// and it is not cancelled. A null response counts as Cancel. The default auto-close time
        /// is 3600 s.
        /// </summary>
        public static bool OkCancelMsg(
            string title,
            string msg,
            double autoCloseInSeconds = 3600.0
            )
        {
            var inputRequestManager = ServiceLocator.Get<IInputRequestManager>();
            var cancellationTokenSource = new CancellationTokenSource();
            var ts = TimeSpan.FromSeconds(autoCloseInSeconds);
            var request = new DialogRequest(null, title, msg)
            {
                ShowOkButton = true, ShowCancelButton = true, ShowWaitingAnimation = false
            };
            var response = (DialogResponse)inputRequestManager.RequestAndWaitForResponse(request, ts, cancellationTokenSource.Token);

            if (response is null)
            {
                return (false);
            }

            return (!response.IsCancelled);
        }


        /// <summary>
        /// Shared by every caller in the process, so the folder last chosen through FolderBrowse
        /// becomes the start folder of the next browse that passes no initialDir.
        /// </summary>
        static string _lastSelectedFolder = null;
        /// <summary>
        /// The start folder is chosen in this order: initialDir, then the last folder picked here,
        /// then the application data folder. The call waits with TimeSpan.MaxValue, so there is no
        /// practical timeout. It returns the selected path, or string.Empty on cancel, in which
        /// case the remembered folder is left unchanged.
        /// </summary>
        public static string FolderBrowse(string title, string initialDir = null)
        {
            var inputRequestManager = ServiceLocator.Get<IInputRequestManager>();
            var cancellationTokenSource = new CancellationTokenSource();
            var response = (FolderBrowserResponse)inputRequestManager.RequestAndWaitForResponse(
                new FolderBrowserRequest(
                    null, InputRequestScope.Global, title, initialDir ?? _lastSelectedFolder ?? FileSystemUtility.CalraLinAppDataFolder),
                TimeSpan.MaxValue, cancellationTokenSource.Token);

            if (!response.IsCancelled)
            {
                _lastSelectedFolder = response.SelectedPath;
            }

            return (!response.IsCancelled ? response.SelectedPath : string.Empty);
        }


        /// <summary>
        /// Shows a dialog with custom button labels and returns the zero-based index of the pressed
        /// button, or -1 when no response arrives. The wait lasts at most one day, and
        /// defaultButton is passed through as the index of the preselected button.
        /// </summary>
        public static int MsgBox(
            string title,
            string msg,
            MessageDialogStyle style,
            int defaultButton,
            params string[] buttonLabels)
        {
            var inputRequestManager = ServiceLocator.Get<IInputRequestManager>();
            var cancellationTokenSource = new CancellationTokenSource();
            var ts = TimeSpan.FromDays(1);
            var request = new DialogRequest(null, title, msg, style, InputRequestScope.Global, buttonLabels)
            {
                ShowWaitingAnimation = false, DefaultButtonIndex = defaultButton,
            };
            var response = (DialogResponse)inputRequestManager.RequestAndWaitForResponse(request, ts, cancellationTokenSource.Token);

            // If no response arrives, -1 is returned, which cannot collide with a real button
            // index.
            return (response?.ButtonIndex ?? -1);
        }


        /// <summary>
        /// Opens a dialog with a waiting animation and only a Cancel button, then returns at once
        /// without waiting for the user. The caller receives both the token source handed to the
        /// request and the started response task, and owns them from then on.
        /// </summary>
        public static void ShowBusyDialogWithCancel(
            string title,
            string msg,
            out CancellationTokenSource cts,
            out Task<IInputResponse> responseTask)
        {
            // A null title means "no busy dialog": both out values are null, and callers must
            // check for that before using them.
            if (title is null)
            {
                cts = null;
                responseTask = null;

                return;
            }

            var inputRequestManager = ServiceLocator.Get<IInputRequestManager>();
            cts = new CancellationTokenSource();
            var ts = TimeSpan.FromHours(1);
            var request = new DialogRequest(null, title, msg)
            {
                ShowWaitingAnimation = true, ShowOkButton = false, ShowCancelButton = true,
            };

            responseTask = inputRequestManager.Request(request, ts, cts.Token);
            // The task returned by Request is started explicitly here, so the dialog is shown
            // before this method returns.
            responseTask.Start();
        }


        /// <summary>
        /// Three lock objects, one set per instance, each created once with the instance; the
        /// getters always return the same object.
        /// </summary>
        public object ConnectionResetLockObject { get; } = new object();
        public object InResetLockObject { get; } = new object();
        public object MeasurementLockObject { get; } = new object();

        /// <summary>
        /// Writes one spectrum (xValues against a single yValues row) plus metadata to the given
        /// path in Aspect format. The user and machine names come from the current environment. It
        /// returns the path on success and string.Empty if anything throws, so callers test for an
        /// empty result rather than catching.
        /// </summary>
        public static string WriteAspectFile(
            string file,
            double[] xValues, double[] yValues,
            uint average,
            double integTimeMs,
            string deviceSerial, string moduleSerial,
            string title,
            string extendedNote,
            DateTime date,
            Encoding enc,
            SpectrumInformation info = null)
        {
            try
            {
                AspectMetaData amd = new AspectMetaData
                {
                    TimeStamp = date,
                    SampleAverage = average,
                    SampleIntTime = integTimeMs,
                    InfoShort = title,
                    InfoLong = extendedNote,
                    ModuleNumber = moduleSerial,
                    SerialNumber = deviceSerial,
                    UserID = Environment.UserName,
                    MachineID = Environment.MachineName,
                };

                // The optional SpectrumInformation is stored as JSON in the metadata; when it is
                // null the metadata carries no JSON.
                if(info != null)
                {
                    amd.MetaDataJson = info.ToJson();
                }

                AspectParser parser = new AspectParser(file, amd);
                // The y data is wrapped in a one-row jagged array because the writer accepts
                // several series; only one is written here.
                parser.AspectWrite(xValues, new double[][] { yValues }, null, enc);

                return (file);
            }
            catch (Exception)
            {
                return (string.Empty);
            }
        }

        /// <summary>
        /// Builds a temp-folder path and delegates to WriteAspectFile with UTF-8 encoding. For
        /// serial "1234" and partOfName "Dark" the file is SN1234_Dark_ followed by the timestamp
        /// digits in yyyyMMdd-HHmmss form, then .dat. Two calls with the same serial and part
        /// within the same second therefore get the same path.
        /// </summary>
        public static string WriteAspectFileToTempPath(
            double[] xValues, double[] yValues,
            uint average,
            double integTimeMs,
            string deviceSerial, string moduleSerial,
            string partOfName,
            string title,
            string extendedNote,
            DateTime date,
            SpectrumInformation info = null)
        {
            return (
                WriteAspectFile(
                    Path.Combine(Path.GetTempPath(), $"SN{deviceSerial}_{partOfName}_{date:yyyyMMdd-HHmmss}.dat"),
                    xValues, yValues,
                    average,
                    integTimeMs,
                    deviceSerial, moduleSerial,
                    title,
                    extendedNote,
                    date,
                    Encoding.UTF8,
                    info)
            );
        }

        /// <summary>
        /// Writes the result text to SN{serial}_{fileNamePart}_{timestamp}.txt in the temp folder,
        /// with the date on the first line. It returns the path, or string.Empty on any exception.
        /// </summary>
        public static string WriteResultAsTextFile(string deviceSerial, string result,  DateTime date, string fileNamePart)
        {
            try
            {
                string file = Path.Combine(Path.GetTempPath(), $"SN{deviceSerial}_{fileNamePart}_{date:yyyyMMdd-HHmmss}.txt");
                // The date is turned into text with its default ToString, so the header line
                // follows the current culture's format.
                result = date + Environment.NewLine + result;
                CalrefenFile.WriteAllText(file, result);

                return (file);
            }
            catch (Exception)
            {
                return (string.Empty);
            }
        }

        /// <summary>
        /// Scans the inclusive rectangle from rows startRow..endRow and columns startCol..endCol,
        /// returning the largest value and its position through iRow and iCol. Bounds are not
        /// checked, so any index outside a row throws IndexOutOfRangeException. Example: for
        /// {{1,5},{5,2}} over rows 0..1 and cols 0..1, the result is 5 at (0,1), because the strict
        /// comparison keeps the first of equal maxima.
        /// </summary>
        public static double GetMaximum(double[][] values, int startRow, int endRow, int startCol, int endCol, out int iRow, out int iCol)
        {
            iRow = -1;
            iCol = -1;

            // For null or empty input the result is NaN and both indices stay -1.
            if (values is null || values.Length is 0)
            {
                return double.NaN;
            }

            // Starting from MinValue means any real entry replaces it. If the range is empty, for
            // example startRow > endRow, or holds only NaN (NaN never compares greater), the
            // result is MinValue and both indices stay -1.
            double y = double.MinValue;

            for (int row = startRow; row <= endRow; row++)
            {
                for (int col = startCol; col <= endCol; col++)
                {
                    if (values[row][col] > y)
                    {
                        y = values[row][col];
                        iRow = row;
                        iCol = col;
                    }
                }
            }

            return (y);
        }


        /// <summary>
        /// Mirror of GetMaximum: searches the same inclusive rectangle for the smallest value,
        /// keeping the first of equal minima. For {{3,1},{1,4}} over the full range, the result is
        /// 1 at (0,1).
        /// </summary>
        public static double GetMinimum(double[][] values, int startRow, int endRow, int startCol, int endCol, out int iRow, out int iCol)
        {
            iRow = -1;
            iCol = -1;

            if (values is null || values.Length is 0)
            {
                return double.NaN;
            }

            // Starting from MaxValue means that an empty range, or one holding only NaN, returns
            // MaxValue with both indices at -1.
            double y = double.MaxValue;

            for (int row = startRow; row <= endRow; row++)
            {
                for (int col = startCol; col <= endCol; col++)
                {
                    if (values[row][col] < y)
                    {
                        y = values[row][col];
                        iRow = row;
                        iCol = col;
                    }
                }
            }

            return (y);
        }

        /// <summary>
        /// Reads the "FactoryConfiguration" data from the hardware into a temp .oscx file, loads
        /// the file into memory, deletes it, and returns the bytes as the result's data for the
        /// user to save. Exceptions are not caught here: they propagate after the finally block has
        /// restored the flags and called DeInit.
        /// </summary>
        public static ComposableActionResult LoadDeviceCfgFromHw(ISpectrometerDevice device)
        {
            var caption = StringExtensions.Localize("Load device configuration from hardware");

            // The device needs at least one measurement unit, and the first one must be enabled;
            // otherwise a failed result is returned without touching the hardware.
            if (device.MeasurementUnits.Count is 0)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("Missing configured measurement unit"),
                    true);
            }

            if (!device.MeasurementUnits.First().IsEnabled)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("Configured measurement unit is not enabled"),
                    true);
            }

            // The two flags are captured before they are overridden, so the finally block can put
            // the caller's settings back even if Init or the load throws.
            bool ofrIgnoreCertificateErrors = device.IgnoreCertificateErrors;
            bool ofrCheckProfileCompatibility = device.CheckProfileCompatibility;

            try
            {
                device.IgnoreCertificateErrors = true;
                device.CheckProfileCompatibility = false; // Do not check profile of temporary device against installed module
                device.Init();

                var serial = (device.MeasurementUnits.FirstOrDefault() as ISpectralMeasurementUnit).DeviceSerial;
                var now = CalrefenDateTime.Now;
                // The device name goes into the file name, so characters invalid in paths are
                // replaced with "_". The timestamp keeps names from repeated loads apart unless
                // they fall within the same second.
                var filename = FileSystemUtility.RemoveInvalidFilePathCharacters($"SN{serial}_{device.Name}_" + $"{now:yyyyMMdd-HHmmss}.oscx", "_");
                var path = Path.Combine(Path.GetTempPath(), filename);

                device.LoadDataFromDevice("FactoryConfiguration", path);

                var data = FileToNamedByteData(path);
                // The temp file is deleted only after its bytes have been read into memory, so the
                // returned data does not depend on the file.
                CalrefenFile.Delete(path);

                return new ComposableActionResult(
                    true, 
                    message: StringExtensions.Localize("Configuration loaded successfully."),
                    detail: StringExtensions.Localize("Please save the attached data manually."),
                    suppressFurtherMessages: true,
                    data: data);
            }
            finally
            {
                device.IgnoreCertificateErrors = ofrIgnoreCertificateErrors;
                device.CheckProfileCompatibility = ofrCheckProfileCompatibility;
                // DeInit runs even when Init failed, so it must tolerate a device that never
                // finished initialising.
                device.DeInit();
            }
        }

        /// <summary>
        /// Lets the user choose an .oscx file, parented to the window that was in front when the
        /// action started. The file must exist and describe exactly one device of this device's
        /// exact runtime type. It then calls SaveDeviceCfgToHw with ask set to false, so no further
        /// confirmation is shown. Only the count of matched templates matters; the file path, not
        /// the template, is passed on.
        /// </summary>
        public static ComposableActionResult SelectDeviceCfgAndSaveToHw(ISpectrometerDevice dev)
        {
            var wnd = Framework.Create<IWin32UiExtensions>();
            // The foreground window is captured before any validation, so the file dialog opens
            // over the window the user was working in.
            var hwndForeground = wnd.GetForegroundWindow();

            var caption = (string)StringExtensions.ToLocalizableText("Save configuration file to hardware");

            if (dev.MeasurementUnits.Count is 0)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("Missing configured measurement unit"),
                    true);
            }

            if (!dev.MeasurementUnits.First().IsEnabled)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("Configured measurement unit is not enabled"),
                    true);
            }

            string path = wnd.SelectFile(
                StringExtensions.Localize("Select file with device configuration"),
                StringExtensions.Localize("OMC Config Files (*.oscx)|*.oscx|All Files (*.*)|*.*"),
                null,
                "oscx",
                true,
                hwndForeground);

            // A cancelled file dialog yields an empty or whitespace path and ends here as "No file
            // selected".
            if (string.IsNullOrWhiteSpace(path))
            {
                return new ComposableActionResult(
                       false,
                       caption,
                       StringExtensions.Localize("No file selected"),
                       true);
            }

            if (!CalrefenFile.Exists(path))
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("File does not exist"),
                    true);
            }

            // Exact type equality is used, so a template of a derived or base device class in the
            // file does not count as compatible.
            List<ISpectrometerDevice> matchedDevices =
                SpectralMeasurementUnitExtensions.GetDevicesFromOscx(path, out _)
                    .OfType<ISpectrometerDevice>()
                    .Where(t => t.GetType() == dev.GetType())
                    .ToList();

            if (matchedDevices.Count is 0)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("No compatible device template found"),
                    true);
            }

            if (matchedDevices.Count > 1)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("More than one compatible device templates found"),
                    true);
            }

            return SaveDeviceCfgToHw(dev, false, path);
        }

        /// <summary>
        /// Same selection and validation as SelectDeviceCfgAndSaveToHw, but the chosen file goes to
        /// PrepareFactoryDevice with ask set to false instead of being written to hardware.
        /// </summary>
        public static ComposableActionResult SelectDeviceCfgAndPrepareFactoryDevice(ISpectrometerDevice dev)
        {
            var wnd = Framework.Create<IWin32UiExtensions>();
            var hwndForeground = wnd.GetForegroundWindow();

            var caption = (string)StringExtensions.ToLocalizableText("Prepare configuration file for saving to hardware");

            if (dev.MeasurementUnits.Count is 0)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("Missing configured measurement unit"),
                    true);
            }

            if (!dev.MeasurementUnits.First().IsEnabled)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("Configured measurement unit is not enabled"),
                    true);
            }

            string path = wnd.SelectFile(
                StringExtensions.Localize("Select file with device configuration"),
                StringExtensions.Localize("OMC Config Files (*.oscx)|*.oscx|All Files (*.*)|*.*"),
                null,
                "oscx",
                true,
                hwndForeground);

            if (string.IsNullOrWhiteSpace(path))
            {
                return new ComposableActionResult(
                       false,
                       caption,
                       StringExtensions.Localize("No file selected"),
                       true);
            }

            if (!CalrefenFile.Exists(path))
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("File does not exist"),
                    true);
            }

            List<ISpectrometerDevice> matchedDevices =
                SpectralMeasurementUnitExtensions.GetDevicesFromOscx(path, out _)
                    .OfType<ISpectrometerDevice>()
                    .Where(t => t.GetType() == dev.GetType())
                    .ToList();

            if (matchedDevices.Count is 0)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("No compatible device template found"),
                    true);
            }

            if (matchedDevices.Count > 1)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("More than one compatible device templates found"),
                    true);
            }

            return PrepareFactoryDevice(dev, path, false);
        }

        /// <summary>
        /// Writes the "FactoryConfiguration" data to the hardware. When ask is true (the default),
        /// the user first confirms in an OK/Cancel dialog with a one-hour timeout. Declining or a
        /// missing response returns a failed result before Init. With the default empty oscxFile,
        /// the empty string is what SaveDataToDevice receives.
        /// </summary>
        public static ComposableActionResult SaveDeviceCfgToHw(ISpectrometerDevice device, bool ask = true, string oscxFile = "")
        {
            var caption = StringExtensions.Localize("Save device configuration to hardware");
            var abortByUserMsg = StringExtensions.Localize("Aborted by user or error. No changes were made.");

            if (device.MeasurementUnits.Count is 0)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("Missing configured measurement unit"),
                    true);
            }

            if (!device.MeasurementUnits.First().IsEnabled)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("Configured measurement unit is not enabled"),
                    true);
            }

            // With ask false the OR short-circuits, so OkCancelMsg is never called and the user
            // sees no dialog.
            bool response = !ask || OkCancelMsg(
                                 caption,
                                 StringExtensions.Localize("Current configuration of device will be stored on the hardware.\nAre you sure to continue ?"),
                                 3600);

            if (!response)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    abortByUserMsg,
                    true);
            }

            bool ofrIgnoreCertificateErrors = device.IgnoreCertificateErrors;
            bool ofrCheckProfileCompatibility = device.CheckProfileCompatibility;

            try
            {
                device.IgnoreCertificateErrors = true;
                // Both overrides apply for the whole Init and save and are undone in the finally
                // block. Exceptions from the device propagate to the caller.
                device.CheckProfileCompatibility = false; // Do not check profile of temporary device against installed module
                device.Init();

                device.SaveDataToDevice("FactoryConfiguration", oscxFile);

                return new ComposableActionResult(
                    true, 
                    StringExtensions.Localize("Configuration stored successfully."));
            }
            finally
            {
                device.IgnoreCertificateErrors = ofrIgnoreCertificateErrors;
                device.CheckProfileCompatibility = ofrCheckProfileCompatibility;
                device.DeInit();
            }
        }

        /// <summary>
        /// Follows the same sequence as SaveDeviceCfgToHw but calls the device's
        /// PrepareFactoryDevice with the .oscx path. The confirmation text says the configuration
        /// file will be overwritten. ask defaults to true here, and the Select* caller passes
        /// false.
        /// </summary>
        public static ComposableActionResult PrepareFactoryDevice(ISpectrometerDevice device, string oscxFile, bool ask = true)
        {
            var caption = StringExtensions.Localize("Prepare configuration file for saving to hardware");
            var abortByUserMsg = StringExtensions.Localize("Aborted by user or error. No changes were made.");

            if (device.MeasurementUnits.Count is 0)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("Missing configured measurement unit"),
                    true);
            }

            if (!device.MeasurementUnits.First().IsEnabled)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("Configured measurement unit is not enabled"),
                    true);
            }

            bool response = !ask || OkCancelMsg(
                                 caption,
                                 StringExtensions.Localize("Configuration file will be overwritten.\nAre you sure to continue ?"),
                                 3600);

            if (!response)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    abortByUserMsg,
                    true);
            }

            bool ofrIgnoreCertificateErrors = device.IgnoreCertificateErrors;
            bool ofrCheckProfileCompatibility = device.CheckProfileCompatibility;

            try
            {
                device.IgnoreCertificateErrors = true;
                device.CheckProfileCompatibility = false; // Do not check profile of temporary device against installed module
                device.Init();

                // This is the instance method on ISpectrometerDevice taking only the file path,
                // not a recursive call to this static method.
                device.PrepareFactoryDevice(oscxFile);

                return new ComposableActionResult(
                    true, 
                    StringExtensions.Localize("Configuration file stored successfully."));
            }
            finally
            {
                device.IgnoreCertificateErrors = ofrIgnoreCertificateErrors;
                device.CheckProfileCompatibility = ofrCheckProfileCompatibility;
                device.DeInit();
            }
        }

        /// <summary>
        /// Removes the "FactoryConfiguration" data from the hardware. There is no confirmation
        /// dialog, so any prompting must happen before this is called. It uses the same flag
        /// override, Init and finally-restore sequence as the other hardware actions.
        /// </summary>
        public static ComposableActionResult DeleteDeviceCfgOnHw(ISpectrometerDevice device)
        {
            var caption = StringExtensions.Localize("Delete device configuration on hardware");

            if (device.MeasurementUnits.Count is 0)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("Missing configured measurement unit"),
                    true);
            }

            if (!device.MeasurementUnits.First().IsEnabled)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("Configured measurement unit is not enabled"),
                    true);
            }

            bool ofrIgnoreCertificateErrors = device.IgnoreCertificateErrors;
            bool ofrCheckProfileCompatibility = device.CheckProfileCompatibility;

            try
            {
                device.IgnoreCertificateErrors = true;
                device.CheckProfileCompatibility = false; // Do not check profile of temporary device against installed module
                device.Init();

                device.DeleteDataOnDevice("FactoryConfiguration", string.Empty);

                return new ComposableActionResult(
                    true, 
                    StringExtensions.Localize("Configuration deleted on device successfully."));
            }
            finally
            {
                device.IgnoreCertificateErrors = ofrIgnoreCertificateErrors;
                device.CheckProfileCompatibility = ofrCheckProfileCompatibility;
                device.DeInit();
            }
        }

        /// <summary>
        /// Resets the first measurement unit without calling Init or DeInit on the device and
        /// without touching its certificate or profile flags.
        /// </summary>
        public static ComposableActionResult ResetConnectionToHw(ISpectrometerDevice device)
        {
            var caption = StringExtensions.Localize("Reset connection to hardware");

            // The pattern match fails both when there is no unit and when the first unit is not an
            // ISpectralMeasurementUnit, and either case reports a missing unit.
            if (device.MeasurementUnits.FirstOrDefault() is not ISpectralMeasurementUnit mu)
            {
                return new ComposableActionResult(
                       false,
                       caption,
                       StringExtensions.Localize("Missing configured measurement unit"),
                       true);
            }

            if (!mu.IsEnabled)
            {
                return new ComposableActionResult(
                    false,
                    caption,
                    StringExtensions.Localize("Configured measurement unit is not enabled"),
                    true);
            }

            mu.Reset();
            
            return new ComposableActionResult(
                true, 
                StringExtensions.Localize("Connection reset successfully."));
        }

        /// <summary>
        /// Reads the whole file into memory and names the data after its full path. The length is
        /// cast to int, so the file size must stay below int.MaxValue bytes.
        /// </summary>
        private static NamedByteData FileToNamedByteData(string path)
        {
            NamedByteData data;

            using (Stream stream = CalrefenFile.OpenRead(path))
            {
                data = new NamedByteData(
                    path,
                    new BinaryReader(stream).ReadBytes((int)stream.Length));
            }

            return (data);
        }

        /// <summary>
        /// Per-instance dictionaries keyed by module or measurement unit, and the _refreshRequired
        /// flag. They start empty or true, and nothing in this file reads or writes them.
        /// </summary>
        protected Dictionary<ISpectralModule, PropertyAttribute> _oldSlotModules = new Dictionary<ISpectralModule, PropertyAttribute>();
        protected bool _refreshRequired = true;
        protected Dictionary<ISpectralModule, List<PropertyAttribute>> _oldCompensations = new Dictionary<ISpectralModule, List<PropertyAttribute>>();
        protected Dictionary<ISpectralMeasurementUnit, List<PropertyAttribute>> _oldCertificate = new Dictionary<ISpectralMeasurementUnit, List<PropertyAttribute>>();
        protected Dictionary<ISpectralMeasurementUnit, List<PropertyAttribute>> _oldOfr = new Dictionary<ISpectralMeasurementUnit, List<PropertyAttribute>>();
        /// <summary>
        /// Matches exactly six two-digit hexadecimal groups in either case, joined by hyphens.
        /// "00-1A-2b-3C-4d-5E" matches, but colon separators, single-digit groups or any text
        /// around the groups do not, because of the ^ and $ anchors.
        /// </summary>
        public static string HardwareUidPatternMcs600 = @"^([a-fA-F\d]{2}-){5}[a-fA-F\d]{2}$";
    }
}
