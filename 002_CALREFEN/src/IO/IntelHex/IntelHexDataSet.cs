using System.Collections.Generic;

namespace CALREFEN.IO.IntelHex
{
    /// <summary>
    /// Represent a Intel Hex Data Set .
    /// </summary>
    public class IntelHexDataSet
    {
        /// <summary>
        /// Gets or sets the data set.
        /// </summary>
        /// <value>The data set.</value>
        public List<IntelHexData> Data { get; set; }

        /// <summary>
        /// Initializes a new instance of the IntelHexDataSet class.
        /// </summary>
        public IntelHexDataSet()
        {
            // Starts empty so callers can add blocks without a null check.
            Data = new List<IntelHexData>();
        }
    }
}
