namespace CALREFEN.IO.IntelHex
{
    /// <summary>
	/// Represents Intel Hex Data. The hex strings were converted in byte arrays.
	/// </summary>
	public class IntelHexData
	{
        /// <summary>
        /// Gets the address offset.
        /// </summary>
        /// <value>The address offset.</value>
        public uint AddressOffset { get; private set; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public byte[] Data { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntelHexData"/> class.
        /// </summary>
        /// <param name="addressOffset">The address offset.</param>
        /// <param name="data">The data.</param>
        public IntelHexData(uint addressOffset, byte[] data)
        {
            // The array is kept as given and not copied, so later changes by the caller show
            // through.
            AddressOffset = addressOffset;
            Data = data;
        }
	}
}
