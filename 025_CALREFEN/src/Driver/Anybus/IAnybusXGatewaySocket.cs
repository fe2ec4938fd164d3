namespace CALREFEN.Driver.Anybus
{
    /// <summary>
    /// Contract encapsulating a socket used to talk with Anybus X-Gateway.
    /// </summary>
    public interface IAnybusXGatewaySocket
    {
        /// <summary>
        /// Gets an object that be used to synchronize access to the socket.
        /// </summary>
        object SyncRoot { get; }

        /// <summary>
        /// Gets whether the socket has been initialized or not.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Initializes the socket.
        /// </summary>
        /// <param name="address">The IP address of the Anybus X-Gateway.</param>
        /// <param name="port">The TCP port used by the socket.</param>
        void Init(string address, int port);

        /// <summary>
        /// De-initializes the socket.
        /// </summary>
        void DeInit();

        /// <summary>
        /// Reads the specified bytes from the socket.
        /// </summary>
        /// <param name="offset">Offset in DPRAM. 0x0-0x7FF is for write. 0x800 to 0xFFF is for read.</param>
        /// <param name="length">Number of bytes to read.</param>
        byte[] ReadBytes(int offset, int length);

        /// <summary>
        /// Writes the specified bytes to the socket.
        /// </summary>
        /// <param name="offset">Offset in DPRAM. 0x0-0x7FF is for write. 0x800 to 0xFFF is for read.</param>
        /// <param name="bytes">Bytes to write.</param>
        void WriteBytes(int offset, byte[] bytes);
    }
}
