using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement
{
    /// <summary>
    /// Represents the result of a single measurement (Spectral).
    /// </summary>
    public class SpectralResult
    {
        #region Properties
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public double[] Data { get; set; }

        /// <summary>
        /// Gets or sets the module temperature.
        /// </summary>
        /// <value>
        /// The module temperature.
        /// </value>
        public float ModuleTemperature { get; set; }

        /// <summary>
        /// The unit is milliseconds, as the name says.
        /// </summary>
        public double IntegrationTimeMs { get; set; }

        /// <summary>
        /// The number of averages, matching the ushort that AverageCmd reads.
        /// </summary>
        public ushort Average { get; set; }

        /// <summary>
        /// The kind of DateTime (local or UTC) is not fixed by this class.
        /// </summary>
        public DateTime CreatedOn { get; set; }
        
        /// <summary>
        /// The digital input state at the start of the measurement.
        /// </summary>
        public byte DigInStart { get; set; }

        /// <summary>
        /// The digital inputs that changed during the measurement.
        /// </summary>
        public byte DigInChanged { get; set; }

        /// <summary>
        /// The digital input state at the end of the measurement.
        /// </summary>
        public byte DigInEnd { get; set; }

        /// <summary>
        /// A spectrum type tag; this class assigns no meaning to its values.
        /// </summary>
        public byte SpectrumTypeTag4Automatic { get; set; }

        // parameters for normalized transmission and  rotating filter measurements
        public uint MeasurementNumberSinceInit { get; set; }

        /// <summary>
        /// Used for normalized transmission and rotating filter measurements, as noted above.
        /// </summary>
        public uint PlateNumber { get; set; }

        /// <summary>
        /// Counts measurements within the current plate given by PlateNumber.
        /// </summary>
        public uint MeasurementNumberOnPlate { get; set; }

        /// <summary>
        /// A null value means no distance was reported.
        /// </summary>
        public Int32? DistanceInMm { get; set; }
        /// <summary>  Gets or sets Digital IO Counters. LSB contains counter of DIO0 </summary>
        /// <value>
        /// <c>0</c> if counter is not available .</value>
        public uint[] DigInCounter { get; set; }

        # endregion  // Additional data

        # region rotating filter measurement

        /// <summary>  Gets or sets the Sequnce Index </summary>
        /// <value>
        /// Sequnce Index .</value>
        public Int32? SequenceIndex { get; set; }
        #endregion



        #region Sample and Reference Measurement

        /// <summary> Gets or sets the number of digital triggers (LSB=DIG_IN_0,MSB=DIG_IN_15) at the beginning of an measurement. At the moment DI_0_REF and DI_1_SAMPLE are not read</summary>
        /// <value>
        /// The number of Digital Triggers at the beginning of an measurement.
        /// </value>
        public UInt16? DigInsBeforeMeasurement { get; set; }

        /// <summary> Gets or sets the number of digital triggers (LSB=DIG_IN_0,MSB=DIG_IN_15) between the beginning and the end of an measurement. At the moment DI_0_REF and DI_1_SAMPLE are not read</summary>
        /// <value>
        /// The number of Digital Triggers at the beginning of an measurement.
        /// </value>
        public UInt16? DigInsChangeDuringMeasurement { get; set; }

        /// <summary> Gets or sets the number of digital triggers (LSB=DIG_IN_0,MSB=DIG_IN_15) at the end of an measurement. At the moment DI_0_REF and DI_1_SAMPLE are not read</summary>
        /// <value>
        /// The number of Digital Triggers at the beginning of an measurement.
        /// </value>
        public UInt16? DigInsAfterMeasurement { get; set; }
        #endregion  //Sample and Refernece Measurement

        /// <summary>  Gets or sets the number of triggers i.e. edges with the needed steepness at the start trigger pins </summary>
        /// <value>
        /// The number of edges..</value>
        public uint[] NumberOfStartTriggerEdges { get; set; }

        /// <summary>  Gets or sets the number of triggers i.e. edges with the needed steepness at the stop trigger pins </summary>
        /// <value>
        /// The number of edges..</value>
        public uint[] NumberOfStopTriggerEdges { get; set; }

        #region Mulitblock Measurement
        /// <summary> Gets or sets the number of entries maximum what the buffer can hold </summary>
        /// <value>
        /// The buffer size.
        /// </value>
        public uint? BufferSize { get; set; }

        /// <summary> Gets or sets the number of entries currently used in the buffer. If multi_block measurement is stopped only block_size entries are used.</summary>
        /// <value>
        /// The number of currently used entries.
        /// </value>
        public uint? BufferUsedEntries { get; set; }
        
            /// <summary> Gets or sets the number of dropped measurement results. A block of results is considered dropped when the citical block is full and the results was considered to be no longer needed.</summary>
        /// <value>
        /// The number of dropped results.
        /// </value>
        public uint? BufferDroppedResults { get; set; }
        #endregion  // Multiblock Measurement
    }// end class SpectralResult
}
