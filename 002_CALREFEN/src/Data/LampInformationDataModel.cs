/*
 * A serializable copy of a lamp's identity, its flash settings and its electrical and lifetime
 * readings. It is filled field by field from a driver LampInformation object, or left empty for
 * the serializer to populate.
 */
using CALREFEN.Common.Data;
using System.Runtime.Serialization;

namespace CALREFEN.Data
{
    [DataContract]
    public class LampInformationDataModel
    {
        public LampInformationDataModel()
        {
        }

        /// <summary>
        /// Copies each value once, and src must not be null.
        /// </summary>
        public LampInformationDataModel(LampInformation src)
        {
            IsFlash = src.IsFlash;
            Name = src.Name;
            TimeForFlashInMs = src.TimeForFlashInMs;

            TemperatureInC = src.TemperatureInC;
            CurrentMa = src.CurrentMa;
            VoltageMv = src.VoltageMv;
            CurrentLifeTimeHours = src.CurrentLifeTimeHours;
            MaximumLifeTimeHours = src.MaximumLifeTimeHours;
            SerialNumber = src.SerialNumber;
        }

        [DataMember(Order = 1)]
        public string Name { get; set; }

        [DataMember(Order = 2)]
        public bool IsFlash { get; set; }

        [DataMember(Order = 10)]
        public double? TemperatureInC { get; set; }

        [DataMember(Order = 11)]
        public uint? CurrentMa { get; set; }

        [DataMember(Order = 12)]
        public uint? VoltageMv { get; set; }

        [DataMember(Order = 13)]
        public uint? CurrentLifeTimeHours { get; set; }

        [DataMember(Order = 15)]
        public double? TimeForFlashInMs { get; set; }

        /// <summary>
        /// Order 14 writes this member before TimeForFlashInMs and SerialNumber, even though it is
        /// declared between them.
        /// </summary>
        [DataMember(Order = 14)]
        public uint? MaximumLifeTimeHours { get; set; }

        /// <summary>
        /// This shares Order 15 with TimeForFlashInMs, and the data contract serializer breaks such
        /// ties alphabetically, so SerialNumber is written first.
        /// </summary>
        [DataMember(Order = 15)]
        public string SerialNumber { get; set; }
    }
}
