using System.Runtime.Serialization;

namespace CALREFEN.IO.Wifi
{
    /// <summary>
    /// Each member has DataMember, so the DataContractSerializer writes all of these properties.
    /// </summary>
    [DataContract(Name = "WifiAdapterInfo")]
    public class WifiAdapterInfo
    {
        [DataMember]
        public string AdapterName { get; set; }

        [DataMember]
        public bool IsConnected { get; set; }

        [DataMember]
        public bool IsHostedNetworkStarted { get; set; }

        [DataMember]
        public string ProfileName { get; set; }

        [DataMember]
        public WifiOperationMode WifiOperationMode { get; set; }

    }
}
