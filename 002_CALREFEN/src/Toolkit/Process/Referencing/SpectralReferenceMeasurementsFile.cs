/*
 * Wraps one reference measurement result as a file object whose binary serialization comes from
 * BinarySerializableObjectBase; the KnownType attributes name the concrete result, spectrum result
 * and compensation data types that can sit behind the base-typed ReferenceMeasurement property.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Serialization;

namespace CALREFEN.Toolkit.Process.Referencing
{
    [Serializable]
    [KnownType(typeof(SpectralReferenceMeasurementResult))]
    [KnownType(typeof(Math.Calculation.SpectrumResult))]
    [KnownType(typeof(Driver.Spectrometer.SpectrumSourceCompensationData))]
    public class SpectralReferenceMeasurementsFile : BinarySerializableObjectBase<SpectralReferenceMeasurementsFile>
    {
        [DataMember(Name = "ReferenceMeasurement")]
        public ReferenceMeasurementResultBase ReferenceMeasurement { get; set; }

        public SpectralReferenceMeasurementsFile(ReferenceMeasurementResultBase referenceMeasurement)
        {
            ReferenceMeasurement = referenceMeasurement;
        }
    }
}
