namespace CALREFEN.Driver
{
    /// <summary>
    /// Direction of channel seen from buslink-interface
    /// </summary>
    public enum BusDirection
    {
        /// <summary>
        /// Unknown direction
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Direction from BUS to Buslink-Interface (SW-component)
        /// </summary>
        Read = 1,

        /// <summary>
        /// Direction from Buslink-Interface (SW-component) to BUS
        /// </summary>
        Write = 2,

        /// <summary>
        /// Direction Read&Write from/to BUS an Buslink-Interface at the same time
        /// Used inside BIA
        /// </summary>
        ReadAndWrite = 3,

        /// <summary>
        /// Names the clamp drivers use for the members above.
        /// </summary>
        None = Unknown,
        Undefined = Unknown,
        In = Read,
        Input = Read,
        AnalogInput = Read,
        Out = Write,
        Output = Write,
        AnalogOutput = Write,
        InOut = ReadAndWrite,
    }
}
