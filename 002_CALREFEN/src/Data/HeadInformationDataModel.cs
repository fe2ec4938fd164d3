/*
 * A serializable snapshot of a head's name and serial number, copied from a driver HeadInformation
 * object.
 */
using CALREFEN.Common.Data;
using CALREFEN.Driver.Spectrometer;
using System.Runtime.Serialization;

namespace CALREFEN.Data
{
    [DataContract]
    public class HeadInformationDataModel
    {
        public HeadInformationDataModel()
        {
        }

        /// <summary>
        /// Takes a one-time copy of the values in src, which must not be null.
        /// </summary>
        public HeadInformationDataModel(HeadInformation src)
        {
            Name = src.Name;
            SerialNumber = src.SerialNumber;
        }

        [DataMember(Order = 1)]
        public string Name { get; set; }
        [DataMember(Order = 2)]
        public string SerialNumber { get; set; }
    }
}
