/*
 * Device families and connection types; several connection names are aliases, such as Ethernet,
 * ETHERNET and Ip for Tcp.
 */
namespace CALREFEN.Driver
{
    public enum DeviceClass
    {
        Mcs600Based,
        CentaurusBased,
        EmbeddedControllerBased
    }

    public enum DeviceConnectionType
    {
        Unknown,
        Undefined = Unknown,
        /// <summary>
        /// Counting resumes after Undefined (0), so Usb is 1, Tcp 2, Pci 3, LibUsb 4, RS232 5 and
        /// CzCanRS232 6.
        /// </summary>
        Usb,
        Tcp,
        Pci,
        LibUsb,
        RS232,
        CzCanRS232,
        SolvoTiaRS232 = CzCanRS232,
        Simulated = 7,
        Mpi4 = 8,
        Ethernet = Tcp,
        ETHERNET = Tcp,
        Ip = Tcp,
        PciDirect = Pci
    }
}
