using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Represents a scan by an arbitrary device. The scan can contain multiple types simultaneously.
    /// </summary>
    public class ChannelScan : ComponentCollection<IChannelData>, INamedSource
    {
        /// <summary>
        /// Constructs a new instance of type <c>ChannelScan</c>.
        /// </summary>
        /// <param name="sourceID">The unique source identifier.</param>
        /// <param name="sourceName">The name of the source.</param>
        public ChannelScan(Guid sourceID, string sourceName)
        {
            SourceID = sourceID;
            SourceName = sourceName;
            // Every constructor begins with Unknown; validity has to be set afterwards by the code
            // that evaluates the scan.
            Validity = ScanValidity.Unknown;
        }

        /// <summary>
        /// Constructs a new instance of type <c>ChannelScan</c> with initial data.
        /// </summary>
        /// <param name="sourceID">The unique source identifier.</param>
        /// <param name="sourceName">The name of the source.</param>
        /// <param name="data">The item of the collection.</param>
        public ChannelScan(Guid sourceID, string sourceName, params IChannelData[] data)
            : base(data)
        {
            SourceID = sourceID;
            SourceName = sourceName;
            Validity = ScanValidity.Unknown;
        }

        /// <summary>
        /// Constructs a new instance of type <c>ChannelScan</c> with initial data.
        /// </summary>
        /// <param name="sourceID">The unique source identifier.</param>
        /// <param name="sourceName">The name of the source.</param>
        /// <param name="data">The items of the collection.</param>
        public ChannelScan(Guid sourceID, string sourceName, IEnumerable<IChannelData> data)
            : base(data)
        {
            SourceID = sourceID;
            SourceName = sourceName;
            Validity = ScanValidity.Unknown;
        }

        /// <summary>
        /// Retrieves the name of the source.
        /// </summary>
        public string SourceName { get; }

        /// <summary>
        /// Retrieves the unique source identifier.
        /// </summary>
        public Guid SourceID { get; }

        /// <summary>
        /// Returns the validity of the scan.
        /// </summary>
        public ScanValidity Validity { get; set; }

        /// <summary>
        /// Returns the oldest timestamp of all scan elements.
        /// </summary>
        /// <returns></returns>
        public DateTime GetOldestTimestamp()
        {
            // Min throws InvalidOperationException on an empty scan, so callers need at least one
            // element.
            return this.Min(icd => icd.TimeStamp);
        }

        /// <summary>
        /// Returns an array of spectral channel data.
        /// </summary>
        /// <returns></returns>
        public SpectralChannelData[] GetSpectralChannelDataArray()
        {
            // Keeps the original order; because ResistanceChannelData derives from
            // NumericalChannelData, such items also show up in the numerical array.
            return Items.Where(item => item is SpectralChannelData).Select(item => (SpectralChannelData) item).ToArray();
        }

        /// <summary>
        /// Returns an array of numerical channel data.
        /// </summary>
        /// <returns></returns>
        public NumericalChannelData[] GetNumericalChannelDataArray()
        {
            // Includes ResistanceChannelData items, since that class derives from
            // NumericalChannelData.
            return Items.Where(item => item is NumericalChannelData).Select(item => (NumericalChannelData)item).ToArray();
        }

        /// <summary>
        /// Returns an array of positional channel data.
        /// </summary>
        /// <returns></returns>
        public PositionalChannelData[] GetPositionalChannelDataArray()
        {
            return Items.Where(item => item is PositionalChannelData).Select(item => (PositionalChannelData)item).ToArray();
        }

        /// <summary>
        /// Returns an array of digital channel data.
        /// </summary>
        /// <returns></returns>
        public DigitalChannelData[] GetDigitalChannelDataArray()
        {
            return Items.Where(item => item is DigitalChannelData).Select(item => (DigitalChannelData)item).ToArray();
        }

        /// <summary>
        /// Returns an array of resistance channel data.
        /// </summary>
        /// <returns></returns>
        public ResistanceChannelData[] GetResistanceChannelDataArray()
        {
            // Returns only the resistance subset, and the same objects also appear in the
            // numerical array.
            return Items.Where(item => item is ResistanceChannelData).Select(item => (ResistanceChannelData)item).ToArray();
        }
    }
}
