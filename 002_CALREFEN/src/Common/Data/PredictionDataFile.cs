/*
 * Holds a serializable record of prediction data with descriptive fields, a device serial list and
 * a year/month/day expiration, and moves it to and from disk as encrypted zip bytes. Loading reads
 * the file bytes, decrypts them, pulls one XML entry out of the zip and deserializes it through
 * the base class. Saving runs the same steps in reverse with the same entry name. The extension
 * method checks device serials against the stored comma-separated serial list, and GetIsExpired
 * compares a date against the expiration fields.
 */
using System;
using System.IO;

using CALREFEN.Common;
using CALREFEN.Common.Serialization;
using CALREFEN.Common.Utility;
using CALREFEN.Common.IO;
using System.Linq;
using CALREFEN.Driver.Core;

namespace CALREFEN.Common.Data
{
    public static class PredictionDataFileExtensions
    {
        /// <summary>
        /// does the prediction serial number list has a device serial ?
        /// </summary>
        /// <param name="file"></param>
        /// <param name="deviceSerials"></param>
        /// <returns></returns>
        public static bool HasDeviceSerialMatch(this PredictionDataFile file, params string[] deviceSerials)
        {
            // Normalizes the stored list by removing spaces, upper-casing, splitting on commas,
            // passing each piece through TrimLeadingZeros and dropping empty pieces. For example,
            // " a1, B2," splits into "A1", "B2" and an empty piece before trimming, and the empty
            // piece is dropped. A null or blank value yields an empty list.
            var predictionDataFileSerials = (file.DeviceSerialNumber??string.Empty)
                                                                .Replace(" ", "")
                                                                .ToUpperInvariant()
                                                                .Split(',')
                                                                .Select(x => x.TrimLeadingZeros())
                                                                .Where(x => !string.IsNullOrEmpty(x))
                                                                .ToList();

            // does prediction file have no serials? if so return true (no match needed)
            if (!predictionDataFileSerials.Any())
                return true;

            // Device serials get TrimLeadingZeros, and duplicates and empties are removed. The
            // result is true if any of them equals a stored entry by plain string equality. For
            // example, stored "A1,B2" with arguments ("X9", "B2") gives true, while an empty
            // argument list gives false.
            return deviceSerials.Select(x => x.TrimLeadingZeros())
                                .Distinct()
                                .Where(x => !string.IsNullOrEmpty(x))
                                .ToList()
                                .Any(predictionDataFileSerials.Contains);
        }
    }

    [System.Runtime.Serialization.DataContract(Name = "PredictionDataFile")]
    public class PredictionDataFile : SerializableObjectBase<PredictionDataFile>
    {
        /// <summary>
        /// The serialized element is named ProtectionMode, so renaming this property keeps the file
        /// format, while changing Name alters it.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "ProtectionMode")]
        public PredictionDataFileMode PredictionDataFileMode { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "PredictionName")]
        public string PredictionName { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "FeatureName")]
        public string FeatureName { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "FeatureVersion")]
        public string FeatureVersion { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "DeviceSerialNumber")]
        public string DeviceSerialNumber { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "ExpirationDay")]
        public int ExpirationDay { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "ExpirationMonth")]
        public int ExpirationMonth { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "ExpirationYear")]
        public int ExpirationYear { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "PredictionData")]
        public NamedByteDataCollection PredictionData { get; set; }

        public PredictionDataFile()
        {
            // These defaults keep every string non-null and set all three expiration parts to
            // int.MaxValue, so GetIsExpired returns false for any real date until the fields are
            // set.
            PredictionDataFileMode = PredictionDataFileMode.Plain;
            this.PredictionName = string.Empty;
            this.FeatureName = string.Empty;
            this.FeatureVersion = string.Empty;
            this.DeviceSerialNumber = string.Empty;
            this.ExpirationDay = int.MaxValue;
            this.ExpirationMonth = int.MaxValue;
            this.ExpirationYear = int.MaxValue;
            this.PredictionData = new NamedByteDataCollection();
        }

        /// <summary>
        /// Chains to the default constructor first, so fields not passed here keep those defaults;
        /// the collection passed in is stored as given.
        /// </summary>
        public PredictionDataFile(string predictionName, NamedByteDataCollection predictionData)
            : this()
        {
            this.PredictionName = predictionName;
            this.PredictionData = predictionData;
        }


        /// <summary>
        /// Supplies the namespace string to the serialization base class through this override.
        /// </summary>
        protected override string XmlNamespace
        {
            get
            {
                return "http://www.zenlelio.com/spectral/PredictionDataFile/1_0";
            }
        }

        /// <summary>
        /// Loads the prediction data.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        public static PredictionDataFile LoadPredictionData(string file)
        {
            // Reads the whole file and defers to the byte overload.
            return LoadPredictionData(CalrefenFile.ReadAllBytes(file));
        }

        /// <summary>
        /// Loads the prediction data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static PredictionDataFile LoadPredictionData(byte[] data)
        {
            // Decryption must come first because the zip lives inside the encrypted bytes. Empty
            // output is reported as an IOException before any unzip is tried.
            var unencryptedData = Crypto.DecryptData(data);
            if ((unencryptedData == null) || (unencryptedData.Length == 0))
            {
                throw new IOException("Can not create prediction data. No data.");
            }
            // Takes the entry named PredictionData.xml, the same name SavePredictionData writes,
            // so the two names must stay in step.
            var predictionData = ZipUtility.ExtractFirstMatchAsBytes(unencryptedData, "PredictionData.xml");

            if ((predictionData == null) || (predictionData.Length == 0))
            {
                throw new IOException("Can not create prediction data. No data.");
            }

            // Load is the inherited deserializer applied to the extracted XML bytes.
            return Load(predictionData);            
        }

        public void SavePredictionData(string file)
        {
            // Serializes to XML, zips it as a single PredictionData.xml entry, encrypts the zip
            // and writes it. This is the exact inverse of the byte loader's order.
            var predictionData = GetXmlData();

            if ((predictionData == null) || (predictionData.Length == 0))
            {
                throw new IOException("Can not create prediction data. No data.");
            }

            var zipFileAsBytes = ZipUtility.CreateZipFileBytesFromBytes(predictionData, "PredictionData.xml");

            var encryptedData = Crypto.EncryptData(zipFileAsBytes);

            CalrefenFile.WriteAllBytes(file, encryptedData);
        }

        public bool GetIsExpired()
        {
            // Uses CalrefenDateTime.Now as the reference time.
            return GetIsExpired(CalrefenDateTime.Now);
        }

        public bool GetIsExpired(DateTime now)
        {
            // Compares year, then month, then day, returning at the first part that differs, so
            // the expiration day itself still counts as valid. Example: in the expiration year
            // with ExpirationMonth 6 and ExpirationDay 15, day 15 of month 6 gives false, day 16
            // gives true, and any day of month 7 gives true.
            if (now.Year > ExpirationYear)
            {
                return true;
            }
            if (now.Year < ExpirationYear)
            {
                return false;
            }
            if (now.Month > ExpirationMonth)
            {
                return true;
            }
            if (now.Month < ExpirationMonth)
            {
                return false;
            }
            if (now.Day > ExpirationDay)
            {
                return true;
            }
            return false;
        }
    }

}
