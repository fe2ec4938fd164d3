namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download
{
    /// <summary>
    /// Defines memory to which data shall be downloaded.
    /// </summary>
    public enum MemoryNumber
    {
        /// <summary>
        /// Memory for descriptors.
        /// </summary>
        Descriptors = 0,

        /// <summary>
        /// Memory for micro controler firmware.
        /// </summary>
        Microcontroller = 1,

        /// <summary>
        /// Memory for micro controler firmware, bootloader part.
        /// Only used in 1556 devices.
        /// </summary>
        MicrocontrollerForBootloader = 2,

        /// <summary>
        /// Field programmable gate array for spectrometer modules.
        /// </summary>
        FPGA_SI = 4,

        /// <summary>
        /// Field programmable gate array for digital i/o module 1.
        /// </summary>
        FPGA_DIO1 = 5,

        /// <summary>
        /// Field programmable gate array for digital i/o module 2.
        /// </summary>
        FPGA_DIO2 = 6,

        /// <summary>
        /// Field programmable gate array for signal interface module channels 3 and 4.
        /// Only used in 6103 devices.
        /// </summary>
        FPGA_CH3_CH4 = 7,

        /// <summary>
        /// Field programmable gate array for signal interface module channels 5 and 6.
        /// Only used in 6122 and 8230 device.
        /// </summary>
        FPGA_CH5_CH6 = 8,

        /// <summary>
        /// OFR LED strip microcontroller firmware.
        /// Only used in RDX-41 100 10 08 10 devices.
        /// </summary>
        LedOfrA10 = 100,
    }
}
