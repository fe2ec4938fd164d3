/*
 * Diagnostic result for one device, recording its IP address, its serial and whether it was found.
 * Clone copies Id, Header, State and TimeStamp from the base plus these three values.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit
{
    [DataContract]
    public class DeviceInfoDiagnosticCase : DiagnosticCase
    {
        #region Methods

        public override DiagnosticCase Clone()
        {
            return new DeviceInfoDiagnosticCase
            {
                Id = Id,
                Header = Header,
                State = State,
                TimeStamp = TimeStamp,
                IPAddress = IPAddress,
                Serial = Serial,
                Found = Found
            };
        }

        #endregion

        #region Properties

        [DataMember]
        public string IPAddress { get; set; }

        [DataMember]
        public string Serial { get; set; }

        /// <summary>
        /// Defaults to false until set.
        /// </summary>
        [DataMember]
        public bool Found { get; set; }

        #endregion
    }
}
