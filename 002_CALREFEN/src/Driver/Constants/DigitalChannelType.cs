namespace CALREFEN.Driver.Constants
{
    using System;

    /// <summary>
    ///     Which sort of digital channels one needs
    /// </summary>
    [Flags]
    public enum DigitalChannelType
    {
        /// <summary>
        /// Input and Output take the implicit values 1 and 2, so each is a distinct bit and Input |
        /// Output (3) requests both channel kinds.
        /// </summary>
        None = 0,

        /// <summary>
        ///     A channel for digital inputs should be opened
        /// </summary>
        Input,

        /// <summary>
        ///     A channel for digital outputs should be opened
        /// </summary>
        Output,

        /// <summary>
        ///     Names used by the tag-mapped channels for the members above
        /// </summary>
        INPUT = Input,
        WriteOnly = Output,
        ReadWrite = Input | Output
    }
}
