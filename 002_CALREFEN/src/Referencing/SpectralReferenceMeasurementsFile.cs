using System;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Serialization;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Referencing
{
    /// <summary>
    /// Class SpectralReferenceMeasurementsFile.
    /// </summary>
    /// <seealso cref="BinarySerializableObjectBase{SpectralReferenceMeasurementsFile}" />
    [Serializable]
    [KnownType(typeof(SpectralReferenceMeasurementResult))]
    [KnownType(typeof(SpectrumResult))]
    [KnownType(typeof(SpectrumSourceCompensationData))]
    public class SpectralReferenceMeasurementsFile : BinarySerializableObjectBase<SpectralReferenceMeasurementsFile>
    {
        /// <summary>
        /// Gets or sets the reference measurement.
        /// </summary>
        /// <value>The reference measurement.</value>
        [DataMember(Name = "ReferenceMeasurement")]
        public ReferenceMeasurementResultBase ReferenceMeasurement { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpectralReferenceMeasurementsFile" /> class.
        /// </summary>
        /// <param name="referenceMeasurement">The reference measurement.</param>
        public SpectralReferenceMeasurementsFile(ReferenceMeasurementResultBase referenceMeasurement)
        {
            // The result is held by reference; the file serialises whatever state it has at save
            // time.
            this.ReferenceMeasurement = referenceMeasurement;
        }
    }
}
