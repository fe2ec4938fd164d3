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
    }
}
