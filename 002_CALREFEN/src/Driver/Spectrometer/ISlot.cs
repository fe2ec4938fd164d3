namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// SlotIndex is a uint, so a negative value cannot mark 'no slot'.
    /// </summary>
    public interface ISlot
    {
        /// <summary>
        /// Gets or sets the ContainerSlot index within the channel containers.
        /// Zero based value.
        /// </summary>
        uint SlotIndex { get; set; }
    }
}
