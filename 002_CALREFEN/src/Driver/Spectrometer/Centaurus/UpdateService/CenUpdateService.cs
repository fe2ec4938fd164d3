/*
 * Reads hardware info from devices reached through CenDevice connections, compares it with
 * firmware packages, and runs package updates step by step. A package is either a directory
 * holding exactly one .cfg INI file or a zipped .fwx containing one. GetProduct parses that cfg
 * into a ProductType with ordered steps, per-address descriptor exclude lists and an MD5 hash,
 * which .fwx callers compare with the hash read from the package's sign file. UpdateComponents
 * first checks the product against the hardware. It then runs every step on its own CenDevice
 * connection, snapshots component descriptors before changing them, restores them when a step
 * fails, and repeats the whole step list on failure up to maxRetryCount times. The instance fields
 * carry progress state for a single UpdateComponents run, and optional INI log writers record
 * general data, the try number and per-step results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.IO.INI;

namespace CALREFEN.Driver.Spectrometer.Centaurus.UpdateService
{
    /// <summary>
    /// Holds no state between calls apart from the progress fields, so one instance drives one
    /// UpdateComponents run at a time. Every other member is static and can be called without an
    /// instance.
    /// </summary>
    public class CenUpdateService
    {
        /// <summary>
        /// 1-based index of the step being executed in the current try. It is reset to 0 at the
        /// start of each try and incremented before the step's first progress report, which is why
        /// SetProgressInPercent uses _currentStep - 1 as the count of finished steps.
        /// </summary>
        private int _currentStep;
        /// <summary>
        /// Step number seen by the previous SetProgressInPercent call. When it differs from
        /// _currentStep, the next report also sends the "Step n / m" message.
        /// </summary>
        private int _lastStep;
        /// <summary>
        /// Total number of product steps, taken from product.StepNumb at the start of each try. It
        /// is the denominator of the overall progress fraction.
        /// </summary>
        private int _stepNumb;
        /// <summary>
        /// Assigned on every UpdateComponents call. While it is null, SetProgressInPercent returns
        /// without reporting anything.
        /// </summary>
        private IProgressDisplay _progressDisplay;

        #region public methods
        /// <summary>
        /// Lists hardware info for every component behind an existing connection. An initialized
        /// CenSpectrometerInterfaceBase has its CenServer reused for a new CenDevice. Any other
        /// connection, or one that is not initialized yet, falls through to the overload that opens
        /// its own connection from type and address.
        /// </summary>
        public static List<DeviceHardwareInfo> GetDeviceInfoFromHardware(IConnection connection)
        {
            var centaurusConnection = connection as CenSpectrometerInterfaceBase;
            if (centaurusConnection != null && centaurusConnection.IsInitialized)
            {
                var cenDev = new CenDevice(centaurusConnection.CenServer, hardwareResetDelay: 20000, waitTimeBeforeReconnect: 7000);
                cenDev.Connect(false);
                // 0xFF selects every available CAN address in the private overload's filter, not
                // one component.
                var deviceInfo = GetDeviceInfoFromHardware(cenDev, 0xFF);
                // The hardware query does not fill in how the device was reached, so the
                // connection's address and type are copied onto each entry. This lets callers
                // reconnect to the same device for an update.
                deviceInfo.ForEach(x =>
                {
                    x.DeviceAddress = connection.DeviceAddress;
                    x.ConnectionType = connection.ConnectionType;
                });
                return deviceInfo;
            }
            return GetDeviceInfoFromHardware(connection.ConnectionType, connection.DeviceAddress);
        }

        /// <summary>
        /// Opens a dedicated CenDevice from the connection type and string, reads info for all
        /// components and stamps each entry with the connection data. The finally block disposes
        /// the device even when connecting or querying throws.
        /// </summary>
        public static List<DeviceHardwareInfo> GetDeviceInfoFromHardware(DeviceConnectionType connectionType, string connectionString)
        {
            CenDevice cenDev = null;
            try
            {
                cenDev = new CenDevice(connectionType, connectionString, hardwareResetDelay: 20000, waitTimeBeforeReconnect: 7000);
                cenDev.Connect(false);

                var deviceInfo = GetDeviceInfoFromHardware(cenDev, 0xFF);

                deviceInfo.ForEach(x =>
                {
                    x.DeviceAddress = connectionString;
                    x.ConnectionType = connectionType;
                });
                return deviceInfo;
            }
            finally
            {
                // The null-conditional call covers the case where the CenDevice constructor threw
                // before cenDev was assigned.
                cenDev?.Dispose();
            }
        }

        /// <summary>
        /// Packs the single cfg in fwDir and the files it references into a .fwx next to the
        /// firmware directory. Returns false without touching anything when that file already
        /// exists and allowOverwrite is false. Every error collected on the way, whether from
        /// parsing, the bootloader check, the consistency check or packing, ends in one
        /// OmcCmdlineException with InvalidDataSet.
        /// </summary>
        public static bool CreateFwxFile(string fwDir, out string pathFwx, bool allowOverwrite)
        {
            bool fwxCreated = false;
            pathFwx = string.Empty;

            var product = GetDataSetInPath(fwDir, out var errMsg);
            if (product != null)
            {
                // CheckGeneralSection accepts an empty BootloaderRevision, but packing into a .fwx
                // requires one.
                if (string.IsNullOrWhiteSpace(product.BootloaderRevision))
                {
                    errMsg = @"Configuration file does not contain valid bootloader version (entry 'BootloaderRevision' in section [General])";
                }
                else if (product.CheckCfgPropertiesConsistency(ref errMsg))
                {
                    // RootPath is the directory that holds the cfg, so GetDirectoryName yields its
                    // parent and the .fwx is written beside fwDir, not inside it. For a root path
                    // GetDirectoryName returns null and RootPath itself is used.
                    var directory = Path.GetDirectoryName(product.RootPath) ?? product.RootPath;
                    pathFwx = Path.Combine(directory, product.GenerateFwxFilename());
                    // The file is deleted only when it exists and overwriting is allowed. An
                    // existing file with overwriting disallowed fails the next Exists check, so
                    // packing is skipped and the method returns false.
                    if (CalrefenFile.Exists(pathFwx) & allowOverwrite)
                        CalrefenFile.Delete(pathFwx);
                    if (!CalrefenFile.Exists(pathFwx))
                    {
                        // fwxCreated is set whether or not packing succeeded. A packing failure
                        // shows up as text in errMsg and is turned into the exception below.
                        product.PackProductToFwx(pathFwx, ref errMsg);
                        fwxCreated = true;
                    }
                }
            }
            // Also covers a null product: GetProduct leaves its reason in errMsg, so a cfg that
            // fails to parse ends here rather than in a null dereference.
            if (!string.IsNullOrEmpty(errMsg))
                throw new OmcCmdlineException(errMsg, OmcCmdlineErrors.InvalidDataSet);
            return fwxCreated;
        }

        /// <summary>
        /// Bundles every top-level .fwx of fwPath into one zip with the .fwxm extension. The file
        /// is named MetaFw_ followed by the current local time formatted yyyyMMdd_HHmmss and placed
        /// in fwPath's parent directory. The full path is returned.
        /// </summary>
        public static string CreateFwxMetaFile(string fwPath)
        {
            if (!Directory.Exists(fwPath))
            {
                throw new OmcCmdlineException($"'{fwPath}' is not a directory", OmcCmdlineErrors.BadArgument);
            }
            var fwxFiles = Directory.GetFiles(fwPath, "*.fwx");
            if (fwxFiles.Length == 0)
            {
                throw new OmcCmdlineException($"No fwx file in directory '{fwPath}'", OmcCmdlineErrors.BadArgument);
            }
            // A path with a trailing separator makes GetDirectoryName return the directory itself,
            // and the .fwxm then lands inside fwPath.
            var directory = Path.GetDirectoryName(fwPath) ?? fwPath;
            var fwxmFilename = Path.Combine(directory, $"MetaFw_{CalrefenDateTime.Now:yyyyMMdd_HHmmss}.fwxm");
            ZipUtility.CreateZipFileFromFileList(fwxmFilename, fwxFiles);
            return fwxmFilename;
        }

        /// <summary>
        /// Requires exactly one *.cfg directly inside fwPath and parses it. Structural problems
        /// throw: BadArgument for a non-directory, InvalidDataSet for zero or several cfg files.
        /// Content errors from GetProduct are not thrown but come back as a null result with the
        /// reason in errMsg.
        /// </summary>
        public static ProductType GetDataSetInPath(string fwPath, out string errMsg)
        {
            if (!Directory.Exists(fwPath))
            {
                throw new OmcCmdlineException($"'{fwPath}' is not a directory", OmcCmdlineErrors.BadArgument);
            }
            var fileNames = Directory.GetFiles(fwPath, "*.cfg");

            if (fileNames.Length == 0)
            {
                throw new OmcCmdlineException($"No cfg file in directory '{fwPath}'", OmcCmdlineErrors.InvalidDataSet);
            }
            if (fileNames.Length != 1)
            {
                throw new OmcCmdlineException($"More than one cfg file in directory '{fwPath}'", OmcCmdlineErrors.InvalidDataSet);
            }
            return GetProduct(fileNames[0], out errMsg);
        }

        /// <summary>
        /// Records a component's current descriptors the first time its address is seen, so later
        /// steps can reapply identity values and a failed step can write the snapshot back. Modules
        /// keep IP, serial, MAC index and MAC bytes. The info component keeps only its serial. Any
        /// other address records nothing. Later calls for an address already in the dictionary
        /// leave the first snapshot unchanged.
        /// </summary>
        public static void GetValuesToPreserve(CenDevice cenDev, byte canAddress, Dictionary<byte, ModuleValuesToPreserve> valuesToPreserve, byte componentAddressForInfos)
        {
            if (DescriptorStore.IsModule(canAddress))
            {
                if (!valuesToPreserve.ContainsKey(canAddress))
                {
                    var descriptorStore = new DescriptorStore();
                    // The count and list outputs of LoadCopyOfDescriptors are discarded; only the
                    // property collection is kept.
                    descriptorStore.Properties = cenDev.LoadCopyOfDescriptors(canAddress, out int _, out List<string> _);
                    // StartValidApp and ProductRevision entries are removed before Properties is
                    // captured, so a restore after a failed step does not write those entries
                    // back.
                    descriptorStore.RemoveStartValidAppEntries();
                    descriptorStore.RemoveProductRevisionEntry();
                    var preserveValue = new ModuleValuesToPreserve
                    {
                        IpAddress = descriptorStore.GetIpAddress(),
                        SerialNo = descriptorStore.GetSerialNo(),
                        MacAddrIndex = descriptorStore.GetMacAddressIndex(),
                        canAddress = canAddress,
                        Properties = descriptorStore.Properties
                    };
                    // out arguments must be variables or fields, so MacHighBytes and MacLowBytes
                    // are written directly into fields of the freshly created
                    // ModuleValuesToPreserve.
                    descriptorStore.GetMacAddress(out preserveValue.MacHighBytes, out preserveValue.MacLowBytes);
                    valuesToPreserve.Add(canAddress, preserveValue);
                }
            }
            else if (canAddress == componentAddressForInfos && !valuesToPreserve.ContainsKey(canAddress))
            {
                // A non-module address is snapshotted only when it is the product's info component
                // and has no entry yet.
                var descriptorStore = new DescriptorStore();
                descriptorStore.Properties = cenDev.LoadCopyOfDescriptors(canAddress, out int _, out List<string> _);
                descriptorStore.RemoveStartValidAppEntries();
                descriptorStore.RemoveProductRevisionEntry();
                var preserveValue = new ModuleValuesToPreserve
                {
                    SerialNo = descriptorStore.GetSerialNo(),
                    canAddress = canAddress,
                    Properties = descriptorStore.Properties
                };
                valuesToPreserve.Add(canAddress, preserveValue);
            }
        }

        /// <summary>
        /// Recognizes a bootloader image by the marker BOOTLOADERUPDATE_V in its file name,
        /// compared case-insensitively through ToUpper, and parses the dotted version after it into
        /// four slots. Example: "Cpu_BootloaderUpdate_V1.4.2.bin" becomes
        /// "CPU_BOOTLOADERUPDATE_V1.4.2", splits into "CPU_" and "1.4.2", and yields {1,4,2,0}.
        /// </summary>
        public static bool IsBootloaderFile(string fwPath, out int[] version)
        {
            version = new int[4];
            var fileName = Path.GetFileNameWithoutExtension(fwPath).ToUpper();
            const string bootloaderMarker = "BOOTLOADERUPDATE_V";
            if (!fileName.Contains(bootloaderMarker))
            {
                return false;
            }
            // RemoveEmptyEntries drops an empty leading part, so text must appear both before and
            // after the marker for the two-part rule to hold. A name that starts with the marker,
            // or contains it twice, throws InvalidDataSet.
            var nameParts = fileName.Split(new[] { bootloaderMarker }, StringSplitOptions.RemoveEmptyEntries);
            if (nameParts.Length != 2)
            {
                throw new OmcCmdlineException("Wrong syntax of bootloader file", OmcCmdlineErrors.InvalidDataSet);
            }
            var versionParts = nameParts[1].Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < versionParts.Length; i++)
            {
                // A segment that is not a number leaves its slot at 0 instead of failing. "1.x.3"
                // becomes {1,0,3,0}.
                if (int.TryParse(versionParts[i], out var number))
                {
                    version[i] = number;
                }
            }
            return true;
        }

        /// <summary>
        /// Parses the bootloader version reported by the component into the same four-slot form
        /// IsBootloaderFile uses, so the two arrays compare position by position. Missing or
        /// non-numeric parts stay 0.
        /// </summary>
        public static int[] GetBootloaderVersion(CenDevice cenDev, byte canAddr)
        {
            var versionParts = cenDev.GetBootloaderVersion(canAddr).Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            var version = new int[4];
            for (int i = 0; i < versionParts.Length; i++)
            {
                if (int.TryParse(versionParts[i], out var number))
                {
                    version[i] = number;
                }
            }
            return version;
        }

        /// <summary>
        /// Decides whether a firmware step can be left out. Only interface firmware qualifies: a
        /// module address with MemId 1 or 2 whose file is a bootloader image. Such a step is
        /// downgrade-protected: it runs only when the file's version is newer than the component's.
        /// </summary>
        private static bool IsStepToSkip(CenDevice cenDev, ProductStep step, byte canAddress, out bool isInterfaceFw)
        {
            bool skip = false;
            // isInterfaceFw is returned through the out parameter even when the file is not a
            // bootloader image.
            isInterfaceFw = DescriptorStore.IsModule(canAddress) && (step.MemId == 1 || step.MemId == 2);
            if (isInterfaceFw && IsBootloaderFile(step.Path, out var bootloaderVersionInFile))
            {
                // Bootloader images are always sent to memory 2, whatever MemId the cfg gave. The
                // change persists on the step object passed in.
                step.MemId = 2;
                var bootloaderVersionInHw = GetBootloaderVersion(cenDev, canAddress);
                // Compares slot by slot and takes the first non-zero result. File {1,4,0,0}
                // against hardware {1,3,9,0} gives 0 then 1, so the step runs. Equal versions give
                // FirstOrDefault's 0, and an older file gives -1; both skip the step.
                var firstDifference = bootloaderVersionInFile.Select((t, i) => t.CompareTo(bootloaderVersionInHw[i])).FirstOrDefault(c => c != 0);
                skip = firstDifference <= 0;
            }
            return skip;
        }

        /// <summary>
        /// Downloads one firmware step to the matched address unless IsStepToSkip rejects it as a
        /// bootloader image that is not newer than the one installed. AllowDebugFw is passed
        /// through to the device download.
        /// </summary>
        public static void SendFwToDevice(CenDevice cenDev, ProductStep step, byte canAddress, bool mock,
            Dictionary<byte, ModuleValuesToPreserve> preservedValues, DownloadService.SetProgressInPercent setProgressInPercent)
        {
            // Computed before IsStepToSkip may rewrite MemId. Because both 1 and 2 count as
            // firmware, that rewrite does not change the result.
            bool isFirmwareStep = step.MemId == 1 || step.MemId == 2;
            if (!IsStepToSkip(cenDev, step, canAddress, out _))
            {
                // The cast uses MemId after IsStepToSkip, so a bootloader image goes to memory 2.
                // CheckFirmwareSection admits only values that are 0, at least 100, or defined in
                // MemoryNumber, and UpdateComponents routes 0 and 100+ elsewhere, so only defined
                // enum values reach here.
                cenDev.SendFwToDevice(canAddress, (MemoryNumber)step.MemId, step.Path, mock, isFirmwareStep, setProgressInPercent, AllowDebugFw);
            }
        }

        /// <summary>
        /// Loads the product from a .fwx (with hash check) or a directory, checks it against the
        /// device, then runs every step in cfg order. A failing step ends the current try after
        /// restoring that step's snapshots; the next try starts again at step 1. Only the last
        /// failing try throws. A .fwx extraction directory is removed in the outer finally.
        /// </summary>
        public void UpdateComponents(
            DeviceConnectionType connectionType, string connectionString, string fwPath, string serialNo,
            int maxRetryCount, int defaultTimeoutReconnectMs, int defaultWaitTimeBeforeReconnect,
            FirmwareUpdateMode mode,
            bool checkMatchingProduct = false, IProgressDisplay progressDisplay = null,
            IIniFileWrapper logFileWrapper = null)
        {
            // The general log section is written before the product is known, so user, machine and
            // start time are logged even if loading fails. It is written again with product
            // details once loading succeeds.
            var startTime = CalrefenDateTime.Now;
            WriteGeneralSectionOfLog(logFileWrapper, null, serialNo, startTime);

            ProductType product;
            var errMsg = string.Empty;
            // Anything that is not an existing directory is treated as a .fwx file and must be a
            // zip.
            var fromFwxFile = !Directory.Exists(fwPath);
            _progressDisplay = progressDisplay;
            if (fromFwxFile)
            {
                if (!ZipUtility.IsZipFile(fwPath))
                {
                    throw new OmcCmdlineException($"'{fwPath}' is whether a fwx file nor a directory", OmcCmdlineErrors.InvalidDataSet);
                }
                // deleteUnzipped is false because the steps read their files from the extracted
                // directory. That directory is deleted in the finally block at the end.
                product = ExtractFwxToProduct(fwPath, ref errMsg, false);
                if (product != null)
                {
                    // Md5Hash was computed by GetProduct over the extracted product. Any mismatch
                    // with the sign file rejects the package before the device is touched.
                    var hashInFile = product.ReadMd5HashFromSignFile(ref errMsg);
                    if (errMsg.Length > 0)
                    {
                        throw new OmcCmdlineException($"{errMsg}", OmcCmdlineErrors.InvalidDataSet);
                    }
                    if (product.Md5Hash.CompareTo(hashInFile) != 0)
                    {
                        throw new OmcCmdlineException($"Corrupt firmware file (Hash does not match)", OmcCmdlineErrors.InvalidDataSet);
                    }
                }
            }
            else
            {
                // Same single-cfg rule as GetDataSetInPath, applied inline.
                var fileNames = Directory.GetFiles(fwPath, "*.cfg");

                if (fileNames.Length == 0)
                {
                    throw new OmcCmdlineException($"No cfg file in directory '{fwPath}'", OmcCmdlineErrors.InvalidDataSet);
                }
                if (fileNames.Length != 1)
                {
                    throw new OmcCmdlineException($"More than one cfg file in directory '{fwPath}'", OmcCmdlineErrors.InvalidDataSet);
                }
                product = GetProduct(fileNames[0], out errMsg);
            }
            // Catches failures from either branch. When extraction or parsing yields no product,
            // errMsg is non-empty, so this throws before product is dereferenced.
            if (errMsg.Length > 0)
            {
                throw new OmcCmdlineException($"{errMsg}", OmcCmdlineErrors.InvalidDataSet);
            }
            // Shared by all tries and steps, so each address is snapshotted once, before the first
            // change made by this call. Later steps and retries reuse that snapshot.
            var preserveDic = new Dictionary<byte, ModuleValuesToPreserve>();
            try
            {
                WriteGeneralSectionOfLog(logFileWrapper, product, serialNo, startTime);
                // When checkMatchingProduct is false, only bootloader compatibility is checked.
                // When it is true, revision, SAP number and an already-installed bundle are
                // checked as well. A mismatch throws and no step runs.
                CheckProductMatching(connectionType, connectionString, product.Sap, product.ElectronicRevision,
                    product.FirmwareBundleVersion, product.BootloaderRevision,
                    !checkMatchingProduct, product.ComponentAddressForInfos);
                bool success = false;
                // Positive cfg values override the caller's defaults. CheckGeneralSection stores
                // -1 for absent or non-numeric entries, which keeps the caller's values.
                if (product.WaitTimeBeforeReconnectMs > 0)
                {
                    defaultWaitTimeBeforeReconnect = product.WaitTimeBeforeReconnectMs;
                }
                if (product.TimeoutReconnectMs > 0)
                {
                    defaultTimeoutReconnectMs = product.TimeoutReconnectMs;
                }
                // Each pass is one complete try. success starts as true and is cleared by a
                // failing step, and a pass ending with success still true stops the loop.
                for (int i = 0; i < maxRetryCount && !success; ++i)
                {
                    WriteTrynumberOfLog(logFileWrapper, i + 1);

                    _stepNumb = product.StepNumb;
                    _currentStep = 0;
                    _lastStep = 0;
                    CenDevice cenDev = null;
                    success = true;
                    string stepMsg;
                    foreach (var productStep in product.Steps)
                    {
                        // For non-TCP connections, every step after the first opens its CenDevice
                        // with an empty connection string. The parameter itself is overwritten, so
                        // on later tries even step 1 uses the empty string.
                        if (connectionType != DeviceConnectionType.Tcp && _currentStep > 0)
                            connectionString = string.Empty;
                        // Incrementing before the first progress report makes SetProgressInPercent
                        // see a changed step and send the "Step n / m" message.
                        ++_currentStep;
                        SetProgressInPercent(1.0);
                        stepMsg = "Ok";
                        try
                        {
                            byte matchingCanAddress = 0;
                            // Each step uses its own connection, created here and disposed in the
                            // step's finally block.
                            cenDev = new CenDevice(connectionType, connectionString, defaultTimeoutReconnectMs, defaultWaitTimeBeforeReconnect);
                            Connect(cenDev, productStep, _currentStep, connectionString);
                            // Picks the first of the step's CAN addresses that the device reports.
                            // The order in the cfg entry therefore sets the priority.
                            var matchingModuleFound = GetMatchingCanAddress(cenDev, productStep, ref matchingCanAddress);
                            SetProgressInPercent(3.0);
                            // An OmcCmdlineException thrown here keeps its Init code on the last
                            // try, because the catch rethrows that exception type unchanged.
                            if (!matchingModuleFound)
                            {
                                stepMsg = "Komponente mit Can-Adresse(n) '" + productStep.CanAddressesAsString() +
                                           "' (hex) nicht gefunden";
                                throw new OmcCmdlineException($"{stepMsg} (Step {_currentStep})", OmcCmdlineErrors.Init);
                            }
                            SetProgressInPercent(5.0);
                            // Snapshot before any write, so the failure path can restore what the
                            // component held before this call.
                            GetValuesToPreserve(cenDev, matchingCanAddress, preserveDic, product.ComponentAddressForInfos);
                            // MemId 0 loads a descriptor file for the matched component. For
                            // modules it is merged with the preserved MAC, serial and, over TCP,
                            // IP address. For the info component only the serial is merged. The
                            // result is filtered by the cfg's exclude list and mode before saving.
                            if (productStep.MemId == 0)
                            {
                                //file for properties
                                var descriptorStore = DescriptorStore.Load(productStep.Path);
                                SetProgressInPercent(7.0);
                                // GetValuesToPreserve has just run for this module address, so
                                // preserveDic is guaranteed to hold its entry for the lookups
                                // below.
                                if (DescriptorStore.IsModule(matchingCanAddress)) //product file #1
                                {
                                    if (!product.CheckCfgPropertiesConsistency(ref errMsg))
                                    {
                                        throw new OmcCmdlineException(errMsg, OmcCmdlineErrors.InvalidDataSet);
                                    }
                                    descriptorStore.RemoveStartValidAppEntries();
                                    descriptorStore.RemoveProductRevisionEntry();
                                    // Writes the device's own MAC back into the descriptors from
                                    // the file, so the file's values do not replace it.
                                    descriptorStore.SetMacAddress(preserveDic[matchingCanAddress].MacHighBytes, preserveDic[matchingCanAddress].MacLowBytes);
                                    SetProgressInPercent(25.0);
                                    // Serial priority: the caller's serialNo first, otherwise the
                                    // one read from the device. The chosen value is stored back
                                    // into serialNo, so later steps, such as MemId 117, use it
                                    // too.
                                    if (string.IsNullOrWhiteSpace(serialNo))
                                    {
                                        serialNo = preserveDic[matchingCanAddress].SerialNo;
                                    }
                                    if (!string.IsNullOrWhiteSpace(serialNo))
                                    {
                                        descriptorStore.SetSerialNo(serialNo);
                                    }
                                    // Over TCP, the IP address of the first preserved entry whose
                                    // address belongs to this step replaces the file's IP address.
                                    if (connectionType == DeviceConnectionType.Tcp)
                                    {
                                        foreach (var item in preserveDic)
                                        {
                                            var preserveValue = item.Value;
                                            if (productStep.CanAddresses.Contains(preserveValue.canAddress))
                                            {
                                                descriptorStore.SetIpAddress(preserveValue.IpAddress);
                                                break;
                                            }
                                        }
                                    }
                                }
                                else if (matchingCanAddress == product.ComponentAddressForInfos)
                                {
                                    // For the info component, SetSerialNo is called even when
                                    // serialNo is still empty after the fallback, unlike the
                                    // module branch.
                                    SetProgressInPercent(20.0);
                                    if (string.IsNullOrWhiteSpace(serialNo))
                                    {
                                        serialNo = preserveDic[matchingCanAddress].SerialNo;
                                    }
                                    descriptorStore.SetSerialNo(serialNo);
                                }

                                SetProgressInPercent(30.0);
                                // Exclude lists are keyed by the address in uppercase hex without
                                // leading zeros, the same format
                                // BuildListsWithDescriptorsToExclude uses. Address 0xC0 looks up
                                // "C0". Without a list, an empty dictionary is used.
                                if (!product.DescriptorExcludeLists.TryGetValue(
                                        $"{matchingCanAddress:X}", out var descriptorExcludeList))
                                    descriptorExcludeList = new Dictionary<string, bool>();
                                // A module with no serial from either source gets the serial key
                                // added to the exclude list with the update-only flag false. The
                                // flag has the same meaning as entries parsed from the cfg.
                                if (string.IsNullOrWhiteSpace(serialNo) &&
                                    DescriptorStore.IsModule(matchingCanAddress))
                                    descriptorExcludeList.Add(DescriptorStore.KeySerialNo, false);
                                var filteredProperties = descriptorStore.FilterStore(descriptorExcludeList, mode);
                                cenDev.SaveDescriptors(filteredProperties, matchingCanAddress, false, SetProgressInPercent, false, out var propertiesNotMatching, false);
                                // Descriptors that did not match after saving are only logged as
                                // warnings, and only when checkMatchingProduct is false.
                                if (!checkMatchingProduct && (propertiesNotMatching != null))
                                    propertiesNotMatching.ForEach(p =>
                                        Logger.Warning(
                                            $"SaveDescriptors problem: {p.DisplayName} {p.Name} = {p.Value}"));
                            }
                            else if (productStep.MemId >= 100)
                            {   // property saving
                                // MemId 100 and above saves a property block numbered MemId - 100.
                                // MemId 117 writes block 17 and, when a serial is known, also sets
                                // the PCB serial number first.
                                var descriptorStore = DescriptorStore.Load(productStep.Path);
                                SetProgressInPercent(7.0);
                                if (productStep.MemId == 117 && !string.IsNullOrWhiteSpace(serialNo))
                                    descriptorStore.SetPcbSerialNo(serialNo);
                                var properties = descriptorStore.Properties;
                                cenDev.SaveDeviceProperties(properties,
                                    matchingCanAddress, (ushort) (productStep.MemId - 100),
                                    false, SetProgressInPercent);
                            }
                            else
                            {  // firmware update
                                // Any other MemId is a firmware download. SendFwToDevice may skip
                                // it when it is a bootloader image that is not newer.
                                SendFwToDevice(cenDev, productStep, matchingCanAddress, false, preserveDic,
                                    SetProgressInPercent);
                            }
                            // Marks this step complete. The next step's reports start from the
                            // next hundredth of the total.
                            SetProgressInPercent(100.0);
                        }
                        catch (Exception exception)
                        {
                            // The exception message becomes the step's log result, and success =
                            // false makes the outer loop run another try.
                            success = false;
                            stepMsg = exception.Message;
                            // Writes the saved snapshots back to every preserved address belonging
                            // to this step. Errors during the restore are ignored, so the step's
                            // original exception is the one reported.
                            try
                            {
                                //restore descriptors as before
                                foreach (var item in preserveDic)
                                {
                                    var preserveValue = item.Value;
                                    if (productStep.CanAddresses.Contains(preserveValue.canAddress))
                                    {
                                        cenDev.SaveDescriptors(preserveValue.Properties, preserveValue.canAddress, false, SetProgressInPercent, true, out _, true);
                                    }
                                }
                            }
                            catch (Exception)
                            { // ignored
                            }
                            // On the last try, OmcCmdlineException is rethrown unchanged to keep
                            // its error code. Any other exception is wrapped as UpdateFirmware
                            // with the step number.
                            if (i + 1 >= maxRetryCount)
                            {
                                if (exception is OmcCmdlineException)
                                    throw;
                                throw new OmcCmdlineException($"{exception.Message} (Step {_currentStep})",
                                    OmcCmdlineErrors.UpdateFirmware);
                            }
                            // Leaves the remaining steps of this try. The next try starts over at
                            // step 1 with fresh progress state.
                            break;
                        }
                        finally
                        {
                            // Every attempted step is logged, whether it succeeded or failed,
                            // including its try number when retries are enabled.
                            WriteStepSectionOfLog(logFileWrapper, productStep, _currentStep, stepMsg, i + 1,
                                maxRetryCount);
                            // Disposing here closes the step's connection before the next step
                            // opens a new one. Setting null keeps a later step's catch from seeing
                            // a stale device.
                            if (cenDev != null)
                            {
                                cenDev.Dispose();
                                cenDev = null;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Only a directory extracted from a .fwx is deleted. A directory passed in by the
                // caller is left untouched.
                if (fromFwxFile & (product != null))
                {
                    FileSystemUtility.DeleteCompleteDirectory(product.RootPath, true);
                }
            }
        }

        /// <summary>
        /// Writes only the ProductRevision descriptor to one CAN address. The value is trimmed and
        /// must not exceed DescriptorConverter.StringMax characters. An empty value is written as a
        /// single space.
        /// </summary>
        public static void UpdateProductRevision(DeviceConnectionType connectionType, string connectionString, 
            string productRevision, int maxRetryCount, int defaultTimeoutReconnectMs, int defaultWaitTimeBeforeReconnect, 
            byte canAddress)
        {
            productRevision = productRevision.Trim();

            if (productRevision.Length > DescriptorConverter.StringMax)
            {
                throw new OmcCmdlineException($"Product revision has more than {DescriptorConverter.StringMax} characters",
                    OmcCmdlineErrors.BadArgument);
            }
            if (productRevision.Length == 0)
            {
                productRevision = " ";
            }
            const bool forceUpdate = false;
            // Connection failures are rethrown as Init errors carrying the connection string. The
            // device is disposed in the finally below once connected.
            CenDevice cenDev = new CenDevice(connectionType, connectionString, defaultTimeoutReconnectMs, defaultWaitTimeBeforeReconnect);
            try
            {
                cenDev.Connect(forceUpdate);
            }
            catch (Exception e)
            {
                throw new OmcCmdlineException("Error connecting with '" + connectionString + "': " + e.Message, OmcCmdlineErrors.Init);
            }

            try
            {
                var canAddrs = cenDev.GetAvailableAddresses(false);
                // The target address must be among those the device reports, otherwise Init is
                // thrown before anything is written.
                if (!canAddrs.Any(x => x == canAddress))
                {
                    throw new OmcCmdlineException($"Component with CAN address '{canAddress:X}' (hex) not found", OmcCmdlineErrors.Init);
                }
                var properties = new PropertyCollection
                {
                    new Property(DescriptorStore.KeyProductRevision, productRevision)
                };
                // No progress callback is passed, and the list of non-matching properties is
                // discarded.
                cenDev.SaveDescriptors(properties, canAddress, forceUpdate, null, false, out _, false);
            }
            finally
            {
                cenDev.Dispose();
                cenDev = null;
            }
        }

        /// <summary>
        /// Writes user, machine, program version, timestamp and serial to section "Allgemein", plus
        /// product details once a product is known. A null wrapper makes every log writer in this
        /// class a no-op. UpdateComponents calls this twice, first without and then with the
        /// product.
        /// </summary>
        public static void WriteGeneralSectionOfLog(IIniFileWrapper logFileWrapper, ProductType productEntry, string serial, DateTime logTime)
        {
            if (logFileWrapper == null)
                return;
            logFileWrapper.WriteIniValue("Allgemein", "Nutzer", Environment.UserName);
            logFileWrapper.WriteIniValue("Allgemein", "Computer", Environment.MachineName);
            // GetEntryAssembly can return null, for example when the process is not started from
            // managed code. The program version is then left out.
            var entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                var myFileVersionInfo = FileVersionInfo.GetVersionInfo(entryAssembly.Location);
                logFileWrapper.WriteIniValue("Allgemein", "Programmversion", myFileVersionInfo.ProductName + " " + myFileVersionInfo.FileVersion);
            }
            // The invariant culture keeps the timestamp format independent of the machine's
            // regional settings.
            logFileWrapper.WriteIniValue("Allgemein", "Zeitstempel", logTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
            logFileWrapper.WriteIniValue("Allgemein", "Serialnummer des Gerätes", serial);
            if (productEntry != null)
            {
                logFileWrapper.WriteIniValue("Allgemein", "ProductName", productEntry.ProductName);
                logFileWrapper.WriteIniValue("Allgemein", "SAP", productEntry.Sap);
                logFileWrapper.WriteIniValue("Allgemein", "DeviceRevision", productEntry.ElectronicRevision.ToString());
                logFileWrapper.WriteIniValue("Allgemein", "FirmwareBundleVersion", productEntry.FirmwareBundleVersion.ToString());
                logFileWrapper.WriteIniValue("Allgemein", "FirmwareBundleInfo", productEntry.FirmwareBundleInfo);
                logFileWrapper.WriteIniValue("Allgemein", "BootloaderRevision", productEntry.BootloaderRevision);
                logFileWrapper.WriteIniValue("Allgemein", "Feature", productEntry.Feature);
                // Stored as hex with an "h" suffix, so address 0x80 is logged as "80h".
                logFileWrapper.WriteIniValue("Allgemein", "ComponentAddressForInfos", $"{productEntry.ComponentAddressForInfos:X}h");
            }
        }

        /// <summary>
        /// Stores the overall result text in the same "Allgemein" section.
        /// </summary>
        public static void WriteResultOfLog(IIniFileWrapper logFileWrapper, string msg)
        {
            if (logFileWrapper == null)
                return;
            logFileWrapper.WriteIniValue("Allgemein", "Ergebnis", msg);
        }

        /// <summary>
        /// Overwritten by every try, so after the run the value is the number of the last try.
        /// </summary>
        public static void WriteTrynumberOfLog(IIniFileWrapper logFileWrapper, int tryNumber)
        {
            if (logFileWrapper == null)
                return;
            logFileWrapper.WriteIniValue("Allgemein", "Versuche", $"{tryNumber}");
        }

        /// <summary>
        /// Writes the file path and result of one step to section "Schritte". Step 3 produces keys
        /// "03_Datei" and "03_Ergebnis". With more than one allowed try, the try number is
        /// inserted, as in "03(2)_Datei", so each try's attempts keep separate keys.
        /// </summary>
        public static void WriteStepSectionOfLog(IIniFileWrapper logFileWrapper, ProductStep productStep, int stepCount, string stepMsg, int retryCount, int maxRetryCount)
        {
            if (logFileWrapper == null)
                return;
            string retryStr = (maxRetryCount > 1) ? $"({retryCount})" : "";
            logFileWrapper.WriteIniValue("Schritte", $"{stepCount:D02}{retryStr}_Datei", productStep.Path);
            logFileWrapper.WriteIniValue("Schritte", $"{stepCount:D02}{retryStr}_Ergebnis", stepMsg);
        }

        /// <summary>
        /// Reads package metadata from a .fwx without a hash check and removes the extracted files
        /// at once, since only cfg values are needed. Errors, whether reported through errMsg or
        /// thrown, end up in Exception with HasValidHardwareInfo false instead of propagating.
        /// </summary>
        public static DeviceHardwareInfo GetDeviceInfoFromFwxFile(string firmwarePathFwx)
        {
            var deviceInfo = new DeviceHardwareInfo();
            string errMsg = null;
            try
            {
                var productType = ExtractFwxToProduct(firmwarePathFwx, ref errMsg, true);
                if (productType != null)
                {
                    deviceInfo.ProductName = productType.ProductName;
                    deviceInfo.SapNumber = productType.Sap;
                    deviceInfo.ElectronicRevision = productType.ElectronicRevision;
                    deviceInfo.FirmwareBundleVersion = productType.FirmwareBundleVersion;
                    deviceInfo.FirmwareBundleInfo = productType.FirmwareBundleInfo;
                    deviceInfo.HasValidHardwareInfo = true;
                    deviceInfo.SupportsFirmwareUpdate = true;
                    // Only the file name is kept, without its directory.
                    deviceInfo.FirmwareFileNameWithoutPath = Path.GetFileName(firmwarePathFwx);
                    deviceInfo.ComponentAddressForInfos = productType.ComponentAddressForInfos;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }
            if (!string.IsNullOrEmpty(errMsg))
            {
                deviceInfo.Exception = errMsg;
                deviceInfo.HasValidHardwareInfo = false;
            }
            return deviceInfo;
        }

        /// <summary>
        /// Puts a .fwx into the temp directory and returns its path. From a .fwxm, the first entry
        /// matching fwxNameOrFwxmMask is extracted. Any other file is copied under the name
        /// fwxNameOrFwxmMask, replacing an existing copy. On any failure, the partial file is
        /// removed and an empty string is returned.
        /// </summary>
        public static string CopyFwToTempPath(string firmwarePath, string fwxNameOrFwxmMask)
        {
            var fwxFilename = string.Empty;
            try
            {
                // ToLower makes the extension test case-insensitive, so ".FWXM" is handled as a
                // meta file.
                if (Path.HasExtension(firmwarePath) && (Path.GetExtension(firmwarePath).ToLower() == ".fwxm"))
                {
                    fwxFilename = ZipUtility.ExtractFirstMatchInZipFile(firmwarePath, Path.GetTempPath(), fwxNameOrFwxmMask);
                }
                else
                {
                    fwxFilename = Path.Combine(Path.GetTempPath(), fwxNameOrFwxmMask);
                    if (CalrefenFile.Exists(fwxFilename))
                        CalrefenFile.Delete(fwxFilename);
                    CalrefenFile.Copy(firmwarePath, fwxFilename);
                }
            }
            catch (Exception)
            {
                // fwxFilename is still empty when the failure came before a name was chosen, and
                // Exists is then false.
                if (CalrefenFile.Exists(fwxFilename))
                    CalrefenFile.Delete(fwxFilename);
                fwxFilename = string.Empty;
            }
            return fwxFilename;
        }

        /// <summary>
        /// Turns a firmware path into a list of package infos. A plain .fwx gives one entry. A
        /// .fwxm is unzipped into a random temp directory and gives one entry per .fwx at its top
        /// level, and that directory is removed in finally. The list is never empty: when nothing
        /// was read, a single entry carries the reason in Exception.
        /// </summary>
        private static List<DeviceHardwareInfo> GetMetaDeviceInfoFromFile(string firmwarePath)
        {
            var deviceHardwareInfo = new List<DeviceHardwareInfo>();
            var deviceInfo = new DeviceHardwareInfo();
            // Any path without the .fwxm extension, including one with no extension, is read as a
            // single .fwx.
            if (!Path.HasExtension(firmwarePath) || (Path.GetExtension(firmwarePath).ToLower() != ".fwxm"))
            {
                var deviceInfoFromFile = GetDeviceInfoFromFwxFile(firmwarePath);
                deviceHardwareInfo.Add(deviceInfoFromFile);
                return deviceHardwareInfo;
            }
            if (ZipUtility.IsZipFile(firmwarePath))
            {
                string tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(tempDir);
                try
                {
                    ZipUtility.ExtractZipFile(firmwarePath, tempDir);
                    var filenames = Directory.GetFiles(tempDir, "*.fwx");
                    if (!filenames.IsNullOrEmpty())
                    {
                        foreach (var filename in filenames)
                        {
                            var deviceInfoFromFile = GetDeviceInfoFromFwxFile(filename);
                            deviceHardwareInfo.Add(deviceInfoFromFile);
                        }
                    }
                    else
                    {
                        deviceInfo.Exception = $"'{firmwarePath}' does not contain any *.fwx files";
                    }
                }
                finally
                {
                    FileSystemUtility.DeleteCompleteDirectory(tempDir, true);
                }
            }
            else
            {
                deviceInfo.Exception = $"'{firmwarePath}' is not a zip file.";
            }
            if (deviceHardwareInfo.Count == 0)
                deviceHardwareInfo.Add(deviceInfo);
            return deviceHardwareInfo;
        }

        /// <summary>
        /// Chooses, for each device component in updateFromInfos, the package with matching SAP
        /// number and device revision, compatible app major version and the highest bundle version.
        /// A component is included only when that package is newer than what is installed, or when
        /// force is set. level is Error for unusable input or ambiguity, Warning when nothing needs
        /// updating, otherwise None.
        /// </summary>
        public static List<DeviceHardwareInfo> GetBestHardwareInfoMatch(string firmwarePath, List<DeviceHardwareInfo> updateFromInfos, out ToleranceLevel level, bool force)
        {
            var updateToInfos = GetMetaDeviceInfoFromFile(firmwarePath);
            if ((updateToInfos == null) || (updateToInfos.Count == 0))
            {
                level = ToleranceLevel.Error;
                return new List<DeviceHardwareInfo>()
                {
                    new DeviceHardwareInfo()
                    {
                        Exception = "Empty firmware file"
                    }
                };
            }
            // force only takes effect when the first package entry was read without an error.
            force &= string.IsNullOrEmpty(updateToInfos[0].Exception);
            // Without device info, a forced call returns every package entry unfiltered. Otherwise
            // the result is an error.
            if ((updateFromInfos == null) || (updateFromInfos.Count == 0))
            {
                if (force)
                {
                    level = ToleranceLevel.None;
                    return updateToInfos;
                }
                level = ToleranceLevel.Error;
                return new List<DeviceHardwareInfo>()
                {
                    new DeviceHardwareInfo()
                    {
                        Exception = "Unknown device info",
                    }
                };
            }

            var devInfoList = new List<DeviceHardwareInfo>();
            level = ToleranceLevel.None;
            bool matchFound = false;
            foreach (var from in updateFromInfos)
            {
                DeviceHardwareInfo toMatch = null;
                // TrimStart removes any mix of leading zeros and hyphens, so "000123-4567-890"
                // becomes "123-4567-890". This matches how CheckGeneralSection stores the SAP
                // number.
                var requestedSap = from.SapNumber.TrimStart('0', '-');
                // Highest bundle version seen for this component so far. Packages require a bundle
                // version of at least 1, so 0 means no candidate yet.
                uint maxRelBootVersion = 0;
                foreach (var toFwx in updateToInfos)
                {
                    // Entries that failed to load carry an Exception and are never candidates.
                    if (!string.IsNullOrEmpty(toFwx.Exception))
                    {
                        continue;
                    }
                    // Both sides carry a component address: packages from the cfg (default 0x80)
                    // and hardware from the CAN address. Differing addresses rule the package out.
                    // With force, the first package with the same address is taken without
                    // checking SAP, revision or version.
                    if ((from.ComponentAddressForInfos != 0) && (toFwx.ComponentAddressForInfos != 0))
                    {   // new fwx
                        if (from.ComponentAddressForInfos != toFwx.ComponentAddressForInfos)
                            continue;
                        if (force)
                        {
                            toMatch = toFwx;
                            toMatch.ConnectionType = from.ConnectionType;
                            toMatch.DeviceAddress = from.DeviceAddress;
                            toMatch.DeviceSerial = from.DeviceSerial;
                            break;
                        }
                    }
                    // The package's SAP number must contain the device's normalized SAP number as
                    // a substring.
                    if (!toFwx.SapNumber.TrimStart('0', '-').Contains(requestedSap))
                    {
                        continue;
                    }
                    if (from.ElectronicRevision != toFwx.ElectronicRevision)
                    {
                        continue;
                    }
                    // An app major of 0 on either side is treated as unknown and accepted.
                    if ((from.AppMajor == 0) || (toFwx.AppMajor == 0) || (from.AppMajor == toFwx.AppMajor))
                    {
                        // Only a tie with the current best is reported. Bundles 5 then 5 give the
                        // "not unique" error. Bundles 7 then 5 leave 7 as the match, and the 5 is
                        // ignored.
                        if (toFwx.FirmwareBundleVersion == maxRelBootVersion)
                        {
                            toMatch = new DeviceHardwareInfo()
                            {
                                Exception = string.Format(
                                    "Firmware for {0} (SAP number '{1}', device revision {2}, bundle version {3}) is not unique.",
                                    from.ProductName, from.SapNumber, from.ElectronicRevision, maxRelBootVersion)
                            };
                            break;
                        }
                        if (toFwx.FirmwareBundleVersion > maxRelBootVersion)
                        {
                            maxRelBootVersion = toFwx.FirmwareBundleVersion;
                            toMatch = toFwx;
                            toMatch.ConnectionType = from.ConnectionType;
                            toMatch.DeviceAddress = from.DeviceAddress;
                            toMatch.DeviceSerial = from.DeviceSerial;
                        }
                    }
                }
                // An ambiguity error discards every result gathered so far and ends the search,
                // returning that error alone.
                if (toMatch != null)
                {
                    if (!string.IsNullOrEmpty(toMatch.Exception))
                    {
                        level = ToleranceLevel.Error;
                        devInfoList.Clear();
                        devInfoList.Add(toMatch);
                        break;
                    }
                    matchFound = true;
                    // Device bundle 3 with best package 4 is added. With best package 3, nothing
                    // is added but matchFound is set, which later selects the "already up to date"
                    // message. A forced match left maxRelBootVersion at 0 and is added only
                    // because force is true.
                    if ((maxRelBootVersion > from.FirmwareBundleVersion) | force)
                    {
                        devInfoList.Add(toMatch);
                    }
                }
            }
            // With nothing to update, a single Warning entry is returned. Its message names the
            // device component whose address equals the first package's address, or the first
            // component when there is none.
            if (devInfoList.Count == 0)
            {
                level = ToleranceLevel.Warning;
                var infoKey = new DeviceHardwareInfo();
                // Find returns null when no component shares the address, and ?? then selects the
                // first device entry.
                var componentInfo = updateFromInfos.Find(c => c.ComponentAddressForInfos == updateToInfos[0].ComponentAddressForInfos) ?? updateFromInfos[0];
                infoKey.Exception = string.Format(matchFound
                    ? "Firmware for {0} (SAP number '{1}', device revision {2}) is already up to date."
                    : "Firmware for {0} (SAP number '{1}', device revision {2}) is not available.",
                    componentInfo.ProductName, componentInfo.SapNumber, componentInfo.ElectronicRevision);
                devInfoList.Add(infoKey);
            }
            return devInfoList;
        }
        #endregion public methods

        #region private helper methods

        /// <summary>
        /// Connects without forcing and rethrows any failure as an Init error that names the
        /// connection string and step number.
        /// </summary>
        public static void Connect(CenDevice cenDev, ProductStep step, int stepCount, string connectionString)
        {
            try
            {
                cenDev.Connect(false);
            }
            catch (Exception e)
            {
                throw new OmcCmdlineException($"Fehler beim Verbinden mit '{connectionString}': {e.Message} (Step {stepCount})",
                    OmcCmdlineErrors.Init);
            }
        }

        /// <summary>
        /// Fills store with every valid, hash-verified product from the .fwx files under rootPath,
        /// searching subdirectories when recursive is set. Problems are collected as lines starting
        /// with "\n- " instead of stopping the scan. The result is true when the store ends up with
        /// at least one product, even if errors were collected.
        /// </summary>
        public static bool ReadConfiguredProductTypes(ProductTypeStore store, string rootPath, out string errMsg, bool recursive)
        {
            store.Reset();
            errMsg = string.Empty;
            if (!Directory.Exists(rootPath))
            {
                errMsg += $"\n- can not find directory '{rootPath}'";
                return false;
            }
            var fwxs = Directory.GetFiles(rootPath, "*.fwx", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            foreach (var filename in fwxs)
            {
                // deleteUnzipped is false, so each accepted product keeps its extracted files at
                // its RootPath.
                var productType = ExtractFwxToProduct(filename, ref errMsg, false);
                if (productType != null)
                {
                    var errMsgHashCheck = string.Empty;
                    // A separate buffer isolates this file's hash error, so it can be reported
                    // with the file name.
                    var hashInFile = productType.ReadMd5HashFromSignFile(ref errMsgHashCheck);
                    if (errMsgHashCheck.Length > 0)
                    {
                        errMsg += $"\n- unsupported fwx file '{filename}': {errMsgHashCheck}";
                    }
                    else if (productType.Md5Hash.CompareTo(hashInFile) != 0)
                    {
                        errMsg += $"\n- corrupt firmware file '{filename}'";
                    }
                    else
                    {
                        // The first product that store.Contains does not yet report wins. A later
                        // duplicate is reported and its extracted directory is deleted.
                        if (!store.Contains(productType))
                        {
                            store.AddItem(productType);
                        }
                        else
                        {
                            errMsg += $"\n- '{productType.ProductName}' exists more than once";
                            FileSystemUtility.DeleteCompleteDirectory(productType.RootPath, true);
                        }
                    }
                }
            }
            return store.NameList().Count > 0;
        }

        /// <summary>
        /// Unzips a .fwx into a new random temp directory and parses its single top-level cfg into
        /// a product with at least one step. Errors are appended to errMsg, so callers can collect
        /// several. On failure, or when deleteUnzipped is set, the temp directory is removed.
        /// Otherwise the extracted files stay at product.RootPath for the caller.
        /// </summary>
        public static ProductType ExtractFwxToProduct(string fwxFile, ref string errMsg, bool deleteUnzipped)
        {
            ProductType productType = null;
            string tempPath = null;
            try
            {
                if (!ZipUtility.IsZipFile(fwxFile))
                {
                    errMsg += $"\n- unsupported fwx file '{fwxFile}'";
                    return null;
                }
                tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(tempPath);
                ZipUtility.ExtractZipFile(fwxFile, tempPath);
                // Only the top level of the archive is searched. Zero or several cfg files reject
                // the package.
                var files = Directory.GetFiles(tempPath, "*.cfg");
                if (files.Length == 0)
                {
                    errMsg += $"\n- '{fwxFile}' does not contain any cfg file";
                    return null;
                }
                if (files.Length > 1)
                {
                    errMsg += $"\n- '{fwxFile}' contains more than one cfg file";
                    return null;
                }
                var errMsgGetProduct = string.Empty;
                productType = GetProduct(files[0], out errMsgGetProduct);
                // A product without steps is rejected here even if GetProduct returned one.
                if ((productType == null) || productType.StepNumb == 0)
                {
                    errMsg += $"\n- '{fwxFile}' does not contain a valid product: {errMsgGetProduct}";
                    return null;
                }
                // The store name comes from the .fwx file name without extension, replacing the
                // cfg-based name GetProduct set.
                productType.NameInProductStore = Path.GetFileNameWithoutExtension(fwxFile);
            }
            catch (Exception e)
            {
                errMsg += $"\n- unsupported fwx file '{fwxFile}' ({e.Message})";
                productType = null;
            }
            finally
            {
                // tempPath is still null when the file was not a zip, so there is nothing to
                // delete.
                if ((productType == null || deleteUnzipped) && !string.IsNullOrEmpty(tempPath))
                {
                    FileSystemUtility.DeleteCompleteDirectory(tempPath, true);
                }
            }

            return productType;
        }

        /// <summary>
        /// Maps a percentage within the current step to a fraction of the whole run. With 4 steps,
        /// step 2 at 50 gives (1*100 + 50) / 400 = 0.375. The first report of a new step also sends
        /// "Step n / m". The method is passed as a callback to CenDevice operations, so their
        /// progress flows through it.
        /// </summary>
        protected virtual void SetProgressInPercent(double value)
        {
            if (_progressDisplay == null)
                return;
            bool stepChanged = _lastStep != _currentStep;
            _lastStep = _currentStep;
            double total = _stepNumb * 100;
            double progress = (_currentStep - 1) * 100 + value;
            progress /= total;
            if (stepChanged)
            {
                _progressDisplay.SetProgressAndMessage(progress, new LocalizableText("Step {0} / {1}", new object[] { _currentStep, _stepNumb }));
                return;
            }
            _progressDisplay.SetProgress(progress);
        }

        /// <summary>
        /// Compares a product's cfg values with the hardware info of the component at
        /// componentAddressForInfos and throws OmcCmdlineException on the first mismatch. Checks
        /// run only when the device reports a valid application. The bootloader test always runs;
        /// revision, SAP number and already-installed bundle are checked only when
        /// checkBootloaderRevisionOnly is false.
        /// </summary>
        public static void CheckProductMatching(DeviceConnectionType connectionType, string connectionString, string sapNo, uint deviceRevision,
            uint firmwareBundleVersion, string bootloaderRevision, bool checkBootloaderRevisionOnly, byte componentAddressForInfos)
        {
            // Nothing is checked when the cfg gives neither a SAP number nor a device revision.
            if (string.IsNullOrEmpty(sapNo) && (deviceRevision == 0))
            {
                return;
            }

            CenDevice cenDev = null;
            try
            {
                cenDev = new CenDevice(connectionType, connectionString, hardwareResetDelay: 20000, waitTimeBeforeReconnect: 7000);
                cenDev.Connect(false);

                var deviceInfo = GetDeviceInfoFromHardware(cenDev, componentAddressForInfos);

                // The component address is missing from the device, so no info could be read.
                if (deviceInfo.Count == 0)
                {
                    throw new OmcCmdlineException($"Hardware info not available for address {componentAddressForInfos:X2}h", OmcCmdlineErrors.InvalidDataSet);
                }

                var devInfo = deviceInfo[0];

                // An empty BootloaderRevision splits into one empty part that fails TryParse.
                // Major and minor then stay 0, and the bootloader checks are skipped.
                string[] bootVersionParts = bootloaderRevision.Split('.');
                uint relBootVersion = (uint)((bootVersionParts.Length > 0 && uint.TryParse(bootVersionParts[0], out var x)) ? (int)x : 0);
                uint relBootRevision = (uint)((bootVersionParts.Length > 1 && uint.TryParse(bootVersionParts[1], out x)) ? (int)x : 0);

                if (devInfo.HasValidApp)
                {
                    // The required major from the cfg must equal the device's app major. A device
                    // with app 1.4 or later also requires a cfg minor of at least 4. Device 1.5
                    // with cfg "1.3" throws, while cfg "1.4" passes.
                    if ((devInfo.AppMajor > 0) && (relBootVersion > 0))
                    {
                        if (relBootVersion != devInfo.AppMajor)
                        {
                            throw new OmcCmdlineException(
                                $"Bootloader revision does not match: available '{devInfo.AppMajor}', required '{relBootVersion}'",
                                OmcCmdlineErrors.InvalidDataSet);
                        }
                        if ((devInfo.AppMajor == 1) && (devInfo.AppMinor >= 4) && (relBootRevision < 4))
                        {
                            throw new OmcCmdlineException(
                                $"Bootloader revision does not match: available >= '1.4', required: '{relBootVersion}.{relBootRevision}'",
                                OmcCmdlineErrors.InvalidDataSet);
                        }
                    }
                    if (!checkBootloaderRevisionOnly)
                    {
                        if ((deviceRevision > 0) && (devInfo.ElectronicRevision != deviceRevision))
                        {
                            throw new OmcCmdlineException(
                                $"Hardware configuration does not match: available '{devInfo.ElectronicRevision}', required '{deviceRevision}'",
                                OmcCmdlineErrors.InvalidDataSet);
                        }

                        if (!string.IsNullOrEmpty(sapNo))
                        {
                            // The device's SAP number must contain the required number after
                            // leading zeros and hyphens are stripped. "0123-456" requires
                            // "123-456".
                            string reqSap = sapNo.TrimStart('0', '-');
                            string avlSap = devInfo.SapNumber;
                            if (!avlSap.Contains(reqSap))
                            {
                                throw new OmcCmdlineException(
                                    $"SAP number does not match: available '{avlSap}', required: '{reqSap}'",
                                    OmcCmdlineErrors.InvalidDataSet);
                            }
                        }

                        // An identical bundle version throws with code AlreadyInstalled.
                        // IsFirmwareInstalledAlready relies on that code to tell an installed
                        // package apart from other mismatches.
                        if ((firmwareBundleVersion > 0) && (firmwareBundleVersion == devInfo.FirmwareBundleVersion) && devInfo.HasValidApp)
                        {
                            throw new OmcCmdlineException(
                                $"Firmware version already installed: '{devInfo.FirmwareBundleVersion}'",
                                OmcCmdlineErrors.AlreadyInstalled);
                        }
                    }
                }
            }
            finally
            {
                cenDev?.Dispose();
            }
        }

        /// <summary>
        /// Reads hardware info for the component at componentAddr, or for every available address
        /// when componentAddr is 0xFF. Entries come out in ascending CAN address order because the
        /// address array is sorted first. SAP numbers are stripped of leading zeros and hyphens.
        /// App major and minor come from the first two version parts, each 0 when missing or
        /// non-numeric.
        /// </summary>
        private static List<DeviceHardwareInfo> GetDeviceInfoFromHardware(CenDevice cenDev, byte componentAddr)
        {
            var hardwareInfoList = new List<DeviceHardwareInfo>();
            var canAddrs = cenDev.GetAvailableAddresses(false);
            Array.Sort(canAddrs);
            foreach (var canAddr in canAddrs)
            {
                if ((componentAddr == 0xFF) || (componentAddr == canAddr))
                {
                    cenDev.GetHardwareInfo(canAddr, out var sapNumber, out var electronicRevision, out var productName,
                        out var bundleVersion, out var bundleInfo, out var deviceSerial,
                        out var appVersionList, out var hasValidApplication, out var productRevisionInfo);
                    var hardwareInfo = new DeviceHardwareInfo
                    {
                        ProductName = productName,
                        ElectronicRevision = electronicRevision,
                        SapNumber = sapNumber.TrimStart('0', '-'),
                        FirmwareBundleVersion = bundleVersion,
                        FirmwareBundleInfo = bundleInfo,
                        ProductRevisionInfo = productRevisionInfo,
                        DeviceSerial = deviceSerial,
                        HasValidApp = hasValidApplication,
                        HasValidHardwareInfo = true,
                        SupportsFirmwareUpdate = true,
                        AppMajor = (uint)((appVersionList.Length != 0 && uint.TryParse(appVersionList[0], out var x)) ? (int)x : 0),
                        AppMinor = (uint)((appVersionList.Length > 1 && uint.TryParse(appVersionList[1], out x)) ? (int)x : 0),
                        ComponentAddressForInfos = canAddr,
                    };
                    hardwareInfoList.Add(hardwareInfo);
                }
            }
            return hardwareInfoList;
        }

        /// <summary>
        /// Returns the first address from the step's list that the device reports, keeping the cfg
        /// order. canAddress stays unchanged when none is present.
        /// </summary>
        private static bool GetMatchingCanAddress(CenDevice cenDev, ProductStep step, ref byte canAddress)
        {
            var cenAddrs = cenDev.GetAvailableAddresses(false);
            foreach (var addr in step.CanAddresses)
            {
                if (cenAddrs.Contains(addr))
                {
                    canAddress = addr;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses a cfg into a ProductType, or returns null with a message in errMsg. [General] and
        /// [Firmware] must exist, compared case-insensitively. Then the general values, the
        /// firmware steps and the exclude lists are read in that order, and the first failure stops
        /// parsing. The MD5 hash is created only for a product that passed every check.
        /// </summary>
        private static ProductType GetProduct(string iniPath, out string errMsg)
        {
            errMsg = "";
            var iniProductTypes = new IniFileWrapper(iniPath);
            var sectionArray = iniProductTypes.GetSections();
            foreach (var sect in new[] { "General", "Firmware" })
            {
                if (!sectionArray.Any(sectionName =>
                    string.Compare(sectionName, sect, true) == 0))
                {
                    errMsg = $"Datei '{Path.GetFileName(iniPath)}' enthält keinen Abschnitt [{sect}]";
                    return null;
                }
            }
            var productType = new ProductType
            {
                NameInProductStore = Path.GetFileNameWithoutExtension(iniPath),
                RootPath = Path.GetDirectoryName(iniPath)
            };
            // CheckGeneralSection must run first because CheckFirmwareSection resolves step paths
            // with product.BuildFullPath relative to RootPath. BuildListsWithDescriptorsToExclude
            // needs the steps built by CheckFirmwareSection.
            if (!CheckGeneralSection(productType, iniProductTypes, out errMsg))
                return null;
            if (!CheckFirmwareSection(productType, iniProductTypes, out errMsg))
            {
                return null;
            }
            if (!BuildListsWithDescriptorsToExclude(productType, iniProductTypes, sectionArray, out errMsg))
            {
                return null;
            }
            productType.CfgPath = iniPath;
            productType.CreateMd5Hash();
            return productType;
        }

        /// <summary>
        /// Reads ExcludeDesc1, ExcludeDesc2, and so on until the first missing key, so numbering
        /// gaps end the list. Each value "0x&lt;1-5 hex&gt;:0x&lt;1-2 hex&gt;" becomes a key
        /// "[D:&lt;decimal&gt;:&lt;decimal&gt;]": "0x2800:0x3B" gives "[D:10240:59]". The matching
        /// ExcludeForUpdateOnly&lt;i&gt; is true for a non-zero integer and false when absent or
        /// non-numeric. At most 999 entries are read.
        /// </summary>
        private static bool CheckSectionForExcludedDescriptors(IniFileWrapper iniProductTypes, string section, Dictionary<string, bool> dict, out string errMsg)
        {
            int i = 1;
            errMsg = "";
            do
            {
                string key = $"ExcludeDesc{i}";
                string tmpCompKey = iniProductTypes.GetIniValue(section, key, string.Empty);
                if (string.IsNullOrEmpty(tmpCompKey))
                {
                    return true;
                }
                // Anchored at both ends, so the whole value must be in this form, including the
                // lowercase "0x" prefixes.
                var compMatch = Regex.Match(
                    tmpCompKey,
                    @"^0x([0-9a-fA-F]{1,5}):0x([0-9a-fA-F]{1,2})$");
                if (!compMatch.Success || compMatch.Groups.Count != 3)
                {
                    errMsg = $"Invalid value '{tmpCompKey}' for key '{key}' in section '{section}' (valid sample: 0x2800:0x3B)";
                    return false;
                }
                key = $"ExcludeForUpdateOnly{i}";
                string tmpForUpdateOnly = iniProductTypes.GetIniValue(section, key, string.Empty).Trim();
                bool forUpdateOnly = false;
                if (!string.IsNullOrEmpty(tmpForUpdateOnly) &&
                    uint.TryParse(tmpForUpdateOnly, out var forUpdateOnlyVal))
                {
                    forUpdateOnly = forUpdateOnlyVal != 0;
                }
                // Parsing cannot fail here because the regex admitted only hex digits, at most 5
                // and 2 of them.
                tmpCompKey = $"[D:{uint.Parse(compMatch.Groups[1].ToString(), NumberStyles.HexNumber)}:{uint.Parse(compMatch.Groups[2].ToString(), NumberStyles.HexNumber)}]";
                ++i;
                dict.Add(tmpCompKey, forUpdateOnly);
            } while (i < 1000);//we have stopped after maximally 1000 entries
            return true;
        }

        /// <summary>
        /// Builds one exclude dictionary per CAN address used by a MemId 0 step, from the cfg
        /// section named after that address. An address used by several steps is read once.
        /// Sections without entries are not stored. The first invalid entry aborts with its
        /// message.
        /// </summary>
        private static bool BuildListsWithDescriptorsToExclude(ProductType product, IniFileWrapper iniProductTypes, List<string> sections, out string errMsg)
        {
            string tmpEntry;
            errMsg = "";
            Dictionary<string, Dictionary<string, bool>> descriptorExcludeLists = product.DescriptorExcludeLists;
            descriptorExcludeLists.Clear();
            foreach (var step in product.Steps)
            {
                if (step.MemId != 0) continue;
                foreach (var canAddr in step.CanAddresses)
                {
                    tmpEntry = $"{canAddr:X}";
                    // The section list is matched case-sensitively against the uppercase hex key,
                    // so the section for address 0xC0 must be named [C0].
                    if (sections.Contains(tmpEntry) && !descriptorExcludeLists.ContainsKey(tmpEntry))
                    {
                        Dictionary<string, bool> dict = new Dictionary<string, bool>();
                        if (!CheckSectionForExcludedDescriptors(iniProductTypes, tmpEntry, dict, out errMsg))
                        {
                            return false;
                        }

                        if (dict.Count == 0) continue;
                        descriptorExcludeLists.Add(tmpEntry, dict);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts "dddd-ddd" or "1 to 6 digits-dddd-ddd", such as "1234-567" or "123456-1234-567",
        /// anchored to the whole string.
        /// </summary>
        public static string PatternSap = @"\A((\d{4}-\d{3})|(\d{1,6}-\d{4}-\d{3}))\Z";

        /// <summary>
        /// Global switch, shared by every caller, that SendFwToDevice passes on to each firmware
        /// download.
        /// </summary>
        public static bool AllowDebugFw = false;

        /// <summary>
        /// Validates and copies the [General] entries into product one at a time. The first invalid
        /// entry returns false with a message naming the cfg file. The optional entries
        /// BootloaderRevision, TimeoutReconnectMs and WaitTimeBeforeReconnectMs are allowed to be
        /// empty or absent.
        /// </summary>
        private static bool CheckGeneralSection(ProductType product, IniFileWrapper iniProductTypes, out string errMsg)
        {
            errMsg = "";
            const string section = "General";
            string key, tmpStr;
            var fName = Path.GetFileName(iniProductTypes.FileName);
            key = @"DeviceRevision";
            tmpStr = iniProductTypes.GetIniValue(section, key, string.Empty).Trim();
            // Positive integer of 1 to 11 digits without a leading zero. When DeviceRevision does
            // not match, the ElectronicRevision key is tried, and the error message then names
            // that key.
            if (!Regex.IsMatch(tmpStr, @"^[1-9]\d{0,10}$"))
            {
                key = "ElectronicRevision"; //backward compatibility
                tmpStr = iniProductTypes.GetIniValue(section, key, string.Empty).Trim();
                if (!Regex.IsMatch(tmpStr, @"^[1-9]\d{0,10}$"))
                {
                    errMsg =
                        $"Datei '{fName}' enthält keine gültige Geräteversion (Eintrag '{key}' im Abschnitt [{section}])";
                    return false;
                }
            }
            product.ElectronicRevision = uint.Parse(tmpStr);

            key = @"Feature";
            tmpStr = iniProductTypes.GetIniValue(section, key, string.Empty).Trim();
            // Feature defaults to "0". Otherwise any character that is invalid in a file path,
            // other than directory separators, rejects the value. This is detected by the removal
            // shortening the string.
            if (string.IsNullOrWhiteSpace(tmpStr))
            {
                product.Feature = "0";
            }
            else
            {
                var sanitized = FileSystemUtility.RemoveInvalidFilePathCharactersExceptDirectorySepatators(tmpStr, "");
                if (tmpStr.Length > sanitized.Length)
                {
                    errMsg = $"Datei '{fName}' enthält ungültiges Feature (Eintrag '{key}' im Abschnitt [{section}])";
                    return false;
                }
                product.Feature = tmpStr;
            }

            key = @"SAP";
            tmpStr = iniProductTypes.GetIniValue(section, key, string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(tmpStr))
            {
                errMsg =
                    $"Datei '{fName}' enthält keine SAP-Nummer (Eintrag '{key}' im Abschnitt [{section}])";
                return false;
            }
            if (!Regex.IsMatch(tmpStr, PatternSap))
            {
                errMsg =
                    $"Datei '{fName}' enthält ungültige SAP-Nummer (entspricht nicht Format xxxxxx-xxxx-xxx)";
                return false;
            }
            // Stored without leading zeros and hyphens, so "000123-4567-890" becomes
            // "123-4567-890". All SAP comparisons in this class use that form.
            product.Sap = tmpStr.TrimStart('0', '-');

            key = @"ProductName";
            tmpStr = iniProductTypes.GetIniValue(section, key, string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(tmpStr))
            {
                errMsg = $"Datei '{fName}' enthält keinen Produktnamen (Eintrag '{key}' im Abschnitt [{section}])";
                return false;
            }
            // 5 to 20 letters, digits, spaces or hyphens.
            if (!Regex.IsMatch(tmpStr, @"^[a-zA-Z0-9 -]{5,20}$"))
            {
                errMsg = $"Datei '{fName}' enthält keinen gültigen Produktnamen (5-20 Zeichen bestehend aus Groß-/Kleinbuchstaben, Ziffern, Bindestrich und Leerzeichen)";
                return false;
            }
            product.ProductName = tmpStr;

            key = @"FirmwareBundleVersion";
            tmpStr = iniProductTypes.GetIniValue(section, key, string.Empty).Trim();
            if (!Regex.IsMatch(tmpStr, @"^[1-9]\d{0,10}$"))
            {
                errMsg =
                    $"Datei '{fName}' enthält keine gültige Firmwarebundle-Version (Eintrag '{key}' im Abschnitt [{section}])";
                return false;
            }
            product.FirmwareBundleVersion = uint.Parse(tmpStr);

            key = @"FirmwareBundleInfo";
            tmpStr = iniProductTypes.GetIniValue(section, key, string.Empty).Trim();
            // Same character set as the product name but 0 to 20 long, so an empty bundle info is
            // valid.
            if (!Regex.IsMatch(tmpStr, @"^[a-zA-Z0-9 -]{0,20}$"))
            {
                errMsg = $"Datei '{fName}' enthält keine gültige Firmwarebundle-Info (0-20 Zeichen bestehend aus Groß-/Kleinbuchstaben, Ziffern, Bindestrich und Leerzeichen)";
                return false;
            }
            product.FirmwareBundleInfo = tmpStr;

            key = @"BootloaderRevision";
            tmpStr = iniProductTypes.GetIniValue(section, key, string.Empty).Trim();
            product.BootloaderRevision = tmpStr;
            if (!string.IsNullOrWhiteSpace(tmpStr) && !Regex.IsMatch(tmpStr, @"^[1-9]\d*(\.\d+){0,3}$"))
            {
                errMsg = $"Datei '{fName}' enthält keine gültige Bootloader-Revision (x.x)";
                return false;
            }

            key = @"ComponentAddressForInfosAsHex";
            // Defaults to "80" when absent, so the info component is 0x80 unless the cfg names
            // another address with 1 or 2 hex digits.
            tmpStr = iniProductTypes.GetIniValue(section, key, @"80").Trim();
            if (!Regex.IsMatch(tmpStr, "^[a-fA-F0-9]{1,2}$"))
            {
                errMsg = $"Datei '{fName}' enthält keine gültige Adresse als Hexadezimalzahl (z.B. C0) für Komponente, die die Hardwareinfos speichert (Eintrag '{key}' im Abschnitt [{section}])";
                return false;
            }
            product.ComponentAddressForInfos = byte.Parse(tmpStr, NumberStyles.HexNumber);

            key = @"TimeoutReconnectMs";
            // Absent or non-integer values become -1. UpdateComponents uses only values above 0,
            // so -1 keeps the caller's default.
            tmpStr = iniProductTypes.GetIniValue(section, key, @"-1").Trim();
            if (int.TryParse(tmpStr, out var intVal))
            {
                product.TimeoutReconnectMs = intVal;
            }
            else
            {
                product.TimeoutReconnectMs = -1;
            }

            key = @"WaitTimeBeforeReconnectMs";
            tmpStr = iniProductTypes.GetIniValue(section, key, @"-1").Trim();
            if (int.TryParse(tmpStr, out intVal))
            {
                product.WaitTimeBeforeReconnectMs = intVal;
            }
            else
            {
                product.WaitTimeBeforeReconnectMs = -1;
            }

            return true;
        }

        /// <summary>
        /// Reads steps from [Firmware] keys "1", "2", and so on, in order, until the first missing
        /// key after "1". Each value is "addr[/addr...],memId,path", for example "C0/C1,1,app.bin"
        /// giving addresses 0xC0 and 0xC1, MemId 1 and a path that must exist after BuildFullPath.
        /// Fields after the third are ignored. Returns true only when the list ends at a missing
        /// key; any invalid entry returns false with its message.
        /// </summary>
        private static bool CheckFirmwareSection(ProductType product, IniFileWrapper iniProductTypes, out string errMsg)
        {
            bool ok;
            int i = 1;
            errMsg = "";
            do
            {
                ok = true;
                var step = new ProductStep();
                var tmpStr = iniProductTypes.GetIniValue("Firmware", i.ToString(), string.Empty);
                if (!string.IsNullOrEmpty(tmpStr))
                {
                    var parts = tmpStr.Split(',');
                    if (parts.Length >= 3)
                    {
                        step.CanAddresses = new List<byte>();
                        // Addresses are hex. NumberStyles.HexNumber accepts surrounding whitespace
                        // but no "0x" prefix, so "0xC0" is rejected.
                        foreach (var canAddress in parts[0].Split('/'))
                        {
                            if (byte.TryParse(canAddress, NumberStyles.HexNumber, null, out var addr))
                            {
                                step.CanAddresses.Add(addr);
                            }
                            else
                            {
                                errMsg = $"{i}. Schritt enthält ungültige Can-Adresse: '{canAddress}' (nur Hex-Ziffern erlaubt)";
                                ok = false;
                                break;
                            }
                        }
                        if (ok)
                        {
                            if (int.TryParse(parts[1], out var fwBlock))
                            {
                                // 0 selects a descriptor file, 100 and above a property block, and
                                // anything else must be a defined MemoryNumber value.
                                if ((fwBlock == 0) || (fwBlock >= 100) || Enum.IsDefined(typeof(MemoryNumber), fwBlock))
                                {
                                    step.MemId = fwBlock;
                                }
                                else
                                {
                                    errMsg = $"{i}. Schritt enthält ungültigen Memory-Id: '{parts[1]}'";
                                    ok = false;
                                }
                            }
                            else
                            {
                                errMsg = $"{i}. Schritt enthält ungültigen Memory-Id: '{parts[1]}'";
                                ok = false;
                            }

                            if (ok)
                            {
                                var fullPath = product.BuildFullPath(parts[2]);
                                if (CalrefenFile.Exists(fullPath))
                                {
                                    step.Path = fullPath;
                                }
                                else
                                {
                                    errMsg = $"{i}. Schritt enthält ungültigen Dateipfad: '{parts[2]}'";
                                    ok = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        errMsg = $"{i}. Schritt enthält nur {parts.Length} statt {3} Einträge";
                        ok = false;
                    }
                }
                else
                {
                    // An empty or missing key ends the list, but only after at least one step. A
                    // missing key "1" is an error.
                    if (i != 1)
                    {
                        break;
                    }
                    errMsg = "1. Schritt fehlt";
                    ok = false;
                }
                // The step is added only when its entry was valid. A failed entry also ends the
                // loop through ok.
                ++i;
                if (ok)
                {
                    product.AddStep(step);
                }
            } while (ok);
            return ok;
        }

        /// <summary>
        /// Tells whether the package's firmware bundle is already on the device. Package errors
        /// throw. Otherwise the full match check runs, and only an AlreadyInstalled failure gives
        /// true. Passing all checks, any other mismatch or a connection failure gives false.
        /// </summary>
        public static bool IsFirmwareInstalledAlready(DeviceConnectionType connectionType, string connectionString, string fwPath)
        {
            ProductType product;
            var errMsg = string.Empty;
            if (!ZipUtility.IsZipFile(fwPath))
            {
                throw new OmcCmdlineException(string.Format(CultureInfo.InvariantCulture, "'{0}' is whether a fwx file nor a directory", fwPath), OmcCmdlineErrors.InvalidDataSet);
            }
            product = ExtractFwxToProduct(fwPath, ref errMsg, false);
            if (product != null)
            {
                var hashInFile = product.ReadMd5HashFromSignFile(ref errMsg);
                if (errMsg.Length > 0)
                {
                    throw new OmcCmdlineException($"{errMsg}", OmcCmdlineErrors.InvalidDataSet);
                }
                if (product.Md5Hash.CompareTo(hashInFile) != 0)
                {
                    throw new OmcCmdlineException($"Corrupt firmware file (Hash does not match)", OmcCmdlineErrors.InvalidDataSet);
                }
            }
            // Covers extraction failures. ExtractFwxToProduct returned null and left its reason in
            // errMsg, so product is never used while null.
            if (errMsg.Length > 0)
            {
                throw new OmcCmdlineException($"{errMsg}", OmcCmdlineErrors.InvalidDataSet);
            }
            try
            {
                CheckProductMatching(connectionType, connectionString, product.Sap, product.ElectronicRevision,
                        product.FirmwareBundleVersion, product.BootloaderRevision,
                        false, product.ComponentAddressForInfos);
                return false;
            }
            catch (OmcCmdlineException e) when (e.ErrorCode == OmcCmdlineErrors.AlreadyInstalled)
            {
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion private helper methods
    }
}
