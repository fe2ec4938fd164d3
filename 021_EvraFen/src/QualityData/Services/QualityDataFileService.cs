/*
 * Keeps quality-data INI files in a tree under BaseDirectory: a device-type folder, then a product
 * folder matched by material-number prefix, then a serial folder. Loading walks that tree, reads
 * every DB_*.ini below it through QualityDataStoreIniFile and stamps each store with the requested
 * device type. The single-store lookup then filters that list by timestamp. Saving resolves or
 * creates the serial folder, writes a DB_ file named from configuration, serial and date, and can
 * add a PDF protocol beside it.
 */
#region using

using EvraFen.QualityData.IniFileData;
using EvraFen.ReportGenerator;
using EvraFen.Utilities;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

#endregion using

namespace EvraFen.QualityData.Services
{
    public class QualityDataFileService : IQualityDataFileService
    {
        #region public properties

        /// <summary>
        /// Shared static default; each new service copies it into BaseDirectory when constructed,
        /// so later changes only affect services created afterwards.
        /// </summary>
        public static string DefaultBaseDirectory = Path.Combine(Path.GetTempPath(), "ZENLELIO Quality Data");

        public string BaseDirectory { get; set; } = DefaultBaseDirectory;
        public PdfReportGenerator PdfReportGenerator { get; set; }
        /// <summary>
        /// Passed unchanged to QualityDataStoreIniFile.Save on every save.
        /// </summary>
        public bool CreateBackupFromIniFileWhileSaving { get; set; }

        #endregion public properties

        #region c'tor

        public QualityDataFileService() { }

        /// <summary>
        /// The property initialiser runs first, then baseDirectory replaces the default; a null or
        /// blank value is accepted here but makes the directory lookups throw
        /// ArgumentNullException.
        /// </summary>
        public QualityDataFileService(string baseDirectory) : this()
        {
            BaseDirectory = baseDirectory;
        }

        #endregion c'tor

        /// <summary>
        /// Loads all stores for the material and serial, then returns the first whose Date equals
        /// date to the whole second. Milliseconds and DateTimeKind are ignored, so a stored
        /// 10:15:30.250 matches a requested 10:15:30.000. Returns null when the folders are missing
        /// or no store matches.
        /// </summary>
        public IQualityDataStore LoadQualityDataStore(DeviceType deviceType, string materialNumber, string serialNumber, DateTime date)
        {
            if (string.IsNullOrWhiteSpace(materialNumber)) { throw new ArgumentNullException("materialNumber"); }
            if (string.IsNullOrWhiteSpace(serialNumber)) { throw new ArgumentNullException("serialNumber"); }
            if (date.Equals(default(DateTime))) { throw new ArgumentException(string.Format("Date must be set to a valid value; actually date is set to '{0}'", date), "date"); }

            List<IQualityDataStore> qualityDataStores = LoadQualityDataStores(deviceType, materialNumber, serialNumber);
            if (qualityDataStores == null) { return null; }

            foreach (var qualityDataStore in qualityDataStores)
            {
                // Any exception while reading a store's Date only skips that store.
                try
                {
                    if (!(qualityDataStore.Date.Year.Equals(date.Year))) { continue; }
                    if (!(qualityDataStore.Date.Month.Equals(date.Month))) { continue; }
                    if (!(qualityDataStore.Date.Day.Equals(date.Day))) { continue; }
                    if (!(qualityDataStore.Date.Hour.Equals(date.Hour))) { continue; }
                    if (!(qualityDataStore.Date.Minute.Equals(date.Minute))) { continue; }
                    if (!(qualityDataStore.Date.Second.Equals(date.Second))) { continue; }

                    return qualityDataStore;
                }
                catch (Exception) { }
            }

            return null;
        }

        /// <summary>
        /// Without a serial number, every DB_*.ini under the product folder is loaded, across all
        /// serial subfolders.
        /// </summary>
        public List<IQualityDataStore> LoadQualityDataStores(DeviceType deviceType, string materialNumber)
        {
            return LoadQualityDataStores(deviceType, materialNumber, null);
        }

        /// <summary>
        /// Returns null when the device-type, product or serial folder is missing, and an empty
        /// list when the folders exist but hold no loadable file.
        /// </summary>
        public List<IQualityDataStore> LoadQualityDataStores(DeviceType deviceType, string materialNumber, string serialNumber)
        {
            if (deviceType.Equals(DeviceType.Unknown)) { throw new ArgumentException("Device type 'Unknown' not supported"); }
            if (string.IsNullOrWhiteSpace(materialNumber)) { throw new ArgumentNullException("materialNumber"); }

            string productQualityDataDirectory = GetProductQualityDataDirectory(deviceType, materialNumber);
            if (productQualityDataDirectory == null) { return null; }

            string qualityDataDirectory = productQualityDataDirectory;
            if (!string.IsNullOrWhiteSpace(serialNumber))
            {
                // Takes the first subfolder whose name begins with serialNumber, in the order
                // Directory.GetDirectories returns; this StartsWith overload is culture-sensitive
                // and case-sensitive.
                qualityDataDirectory = Directory.GetDirectories(productQualityDataDirectory).FirstOrDefault(d => Path.GetFileName(d).StartsWith(serialNumber));
            }

            if (qualityDataDirectory == null) { return null; }

            // Searches all nested folders below the chosen one, not only its top level.
            string[] iniFiles = Directory.GetFiles(qualityDataDirectory, "DB_*.ini", SearchOption.AllDirectories);
            List<IQualityDataStore> qualityDataStores = new List<IQualityDataStore>();
            foreach (string iniFile in iniFiles)
            {
                // A file that fails to load is skipped silently, so one unreadable file does not
                // stop the rest.
                try
                {
                    var qualityDataStore = QualityDataStoreIniFile.Load(iniFile);
                    // Stamps each store with the requested device type, the same one used to pick
                    // the folder.
                    qualityDataStore.DeviceType = deviceType;

                    qualityDataStores.Add(qualityDataStore);
                }
                catch (Exception) { }
            }

            return qualityDataStores;
        }

        /// <summary>
        /// Resolves and creates the target folder first, which also checks the material number,
        /// serial number, date and device type. It then writes the INI file and, only when
        /// PdfReportGenerator is set, a protocol into the same folder.
        /// </summary>
        public void SaveQualityDataStore(IQualityDataStore qualityDataStore)
        {
            string directory = GetQualityDataDirectory(qualityDataStore);
            DateTime date = qualityDataStore.Date;
            // For Configuration "C1" and serial "S7" this gives "DB_C1_S7_", then the timestamp of
            // date without milliseconds, then ".ini".
            string fileName = string.Concat("DB_", qualityDataStore.Configuration, "_", qualityDataStore.SerialNumber, "_", DateTimeUtility.GetFileNameTimeStampWithoutMilliseconds(date), ".ini");

            // Invalid characters are stripped from the file name only; the folder path from
            // GetQualityDataDirectory is used as is.
            QualityDataStoreIniFile.Save(Path.Combine(directory, FileUtility.RemoveInvalidFileNameCharacters(fileName)), qualityDataStore, CreateBackupFromIniFileWhileSaving);

            if (PdfReportGenerator == null) { return; }
            QualityDataProtocolGenerator qualityDataProtocolGenerator = new QualityDataProtocolGenerator(PdfReportGenerator);
            qualityDataProtocolGenerator.CreateProtocol(qualityDataStore, directory);
        }

        /// <summary>
        /// Prefers an existing product folder whose name starts with materialNumber and falls back
        /// to a folder named exactly materialNumber; the serial folder is always named exactly
        /// serialNumber. With BaseDirectory "Q", Module and "M1", an existing "Q/Moduls/M1_X" gives
        /// "Q/Moduls/M1_X/S7", otherwise "Q/Moduls/M1/S7". Nothing is created here.
        /// </summary>
        public string GetQualityDataDirectory(DeviceType deviceType, string materialNumber, string serialNumber)
        {
            if (string.IsNullOrEmpty(BaseDirectory)) { throw new ArgumentNullException("BaseDirectory"); }

            return Path.Combine(GetProductQualityDataDirectory(deviceType, materialNumber) ?? Path.Combine(GetProductQualityDataDirectoryForDeviceType(deviceType), materialNumber), serialNumber);
        }

        /// <summary>
        /// Checks the store before building the path, then creates the folder if needed, so even
        /// callers that only want a path get the folder on disk.
        /// </summary>
        public string GetQualityDataDirectory(IQualityDataStore qualityDataStore)
        {
            if (qualityDataStore == null) { throw new ArgumentNullException("qualityDataStore"); }
            if (string.IsNullOrWhiteSpace(qualityDataStore.MaterialNumber)) { throw new ArgumentNullException("MaterialNumber"); }
            if (string.IsNullOrWhiteSpace(qualityDataStore.SerialNumber)) { throw new ArgumentNullException("SerialNumber"); }
            if (qualityDataStore.Date.Equals(default(DateTime))) { throw new ArgumentException(string.Format("Date must be set to a valid value; actually date is set to '{0}'", qualityDataStore.Date), "Date"); }
            if (qualityDataStore.DeviceType.Equals(DeviceType.Unknown)) { throw new ArgumentException("DeviceType must be set to a valid type."); }

            string directory = GetQualityDataDirectory(qualityDataStore.DeviceType, qualityDataStore.MaterialNumber, qualityDataStore.SerialNumber);
            if (!Directory.Exists(directory)) { Directory.CreateDirectory(directory); }
            return directory;
        }

        /// <summary>
        /// Creates the store's folder as a side effect, through GetQualityDataDirectory, and joins
        /// it with the generator's protocol file name.
        /// </summary>
        public string GetPathToProtocolFile(IQualityDataStore qualityDataStore)
        {
            QualityDataProtocolGenerator qualityDataProtocolGenerator = new QualityDataProtocolGenerator(PdfReportGenerator);

            return Path.Combine(GetQualityDataDirectory(qualityDataStore), qualityDataProtocolGenerator.GetProtocolFileName(qualityDataStore));
        }

        #region private helper methods

        /// <summary>
        /// Gets the product quality data directory.
        /// </summary>
        /// <param name="deviceType">Type of the device.</param>
        /// <param name="materialNumber">The material number.</param>
        private string GetProductQualityDataDirectory(DeviceType deviceType, string materialNumber)
        {
            if (deviceType.Equals(DeviceType.Unknown)) { throw new ArgumentException("Device type 'Unknown' not supported"); }
            if (string.IsNullOrWhiteSpace(materialNumber)) { throw new ArgumentNullException("materialNumber"); }

            string directory = GetProductQualityDataDirectoryForDeviceType(deviceType);
            // Null tells callers the device-type folder does not exist yet; loading then returns
            // null, while the path lookup falls back to a path built from the names.
            if (!Directory.Exists(directory)) { return null; }

            // Prefix match, so material "12" can also select a folder named "123..." if that
            // folder is listed first.
            return Directory.GetDirectories(directory).FirstOrDefault(d => Path.GetFileName(d).StartsWith(materialNumber));
        }

        /// <summary>
        /// Maps each device type to its folder below BaseDirectory; Probe and System share
        /// "Systems", and Unknown or any unlisted value throws NotSupportedException.
        /// </summary>
        private string GetProductQualityDataDirectoryForDeviceType(DeviceType deviceType)
        {
            if (string.IsNullOrWhiteSpace(BaseDirectory)) { throw new ArgumentNullException("BaseDirectory"); }

            string deviceTypeDirectory;
            switch (deviceType)
            {
                case DeviceType.Module:
                    deviceTypeDirectory = "Moduls";
                    break;
                case DeviceType.Probe:
                case DeviceType.System:
                    deviceTypeDirectory = "Systems";
                    break;
                case DeviceType.Cassette:
                    deviceTypeDirectory = "Cassettes";
                    break;
                case DeviceType.Detector:
                    deviceTypeDirectory = "Detectors";
                    break;
                case DeviceType.Accessory:
                    deviceTypeDirectory = "Accessories";
                    break;
                case DeviceType.Component:
                    deviceTypeDirectory = "Parts";
                    break;
                case DeviceType.FilterSensor:
                    deviceTypeDirectory = "FilterSensors";
                    break;
                case DeviceType.Motherboard:
                    deviceTypeDirectory = "Motherboards";
                    break;
                case DeviceType.Sensor:
                    deviceTypeDirectory = "Sensors";
                    break;
                case DeviceType.Stimulus:
                    deviceTypeDirectory = "Stimuli";
                    break;

                default:
                    throw new NotSupportedException(string.Format("DeviceType {0} not supported", deviceType));
            }

            return Path.Combine(BaseDirectory, deviceTypeDirectory);
        }

        #endregion private helper methods

        public override string ToString()
        {
            return "[QualityDataFileService] \"" + BaseDirectory + "\"";
        }
    }
}
