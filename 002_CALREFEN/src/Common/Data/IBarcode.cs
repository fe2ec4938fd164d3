using System;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Interface for barcode information
    /// </summary>
    interface IBarcode
    {
        /// <summary>
        /// sap number
        /// </summary>
        string SapNumber { get; }

        /// <summary>
        /// version of barcode
        /// </summary>
        int Version { get; }

        /// <summary>
        /// Serial number
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Production date
        /// </summary>
        DateTime? ProductionDate { get; }
    }
}
