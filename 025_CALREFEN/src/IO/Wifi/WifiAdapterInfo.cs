using System.Runtime.Serialization;

namespace CALREFEN.IO.Wifi
{
    /// <summary>
    /// No member has DataMember, so the DataContractSerializer writes none of these properties.
    /// </summary>
    [DataContract(Name = "WifiAdapterInfo")]
    public class WifiAdapterInfo
    {
        public string AdapterName { get; set; }

        public bool IsConnected { get; set; }

        public bool IsHostedNetworkStarted { get; set; }

        public string ProfileName { get; set; }

        public WifiOperationMode WifiOperationMode { get; set; }

    }
}
