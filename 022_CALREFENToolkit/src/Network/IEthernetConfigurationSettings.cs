namespace CALREFEN.Toolkit.Network
{
    /// <summary>
    /// Settings of the ethernet configuration service.
    /// </summary>
    public interface IEthernetConfigurationSettings
    {
        /// <summary>
        /// Name of the network link that is configured.
        /// </summary>
        string LinkName { get; }
    }
}
