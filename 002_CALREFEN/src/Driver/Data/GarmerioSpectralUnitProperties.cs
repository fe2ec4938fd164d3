/*
 * Holds the configuration values of one spectral unit as a data contract: its name, the head
 * offsets, the head and spot diameters, the hardware trigger bits, the glass detector settings and
 * the black and white reference positions. Every property is a plain auto-property with no checks.
 * Any value is stored as given, including a detector count above the four fixed offset pairs.
 */
using System.Runtime.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Driver.Data
{
    [DataContract]
    [ReflectionKnownType]
    public class GarmerioSpectralUnitProperties : IGarmerioSpectralUnitProperties
    {
        [DataMember] public string Name { get; set; }

        /// <summary>
        /// Serialized under the name ParallelOffset, and the next property under OrthogonalOffset,
        /// the same terms the per-detector offsets use. Renaming the properties keeps stored data
        /// readable, but changing the Name values does not.
        /// </summary>
        [DataMember(Name = "ParallelOffset")] public double LateralOffset { get; set; }

        [DataMember(Name = "OrthogonalOffset")] public double LongitudinalOffset { get; set; }

        [DataMember] public bool HasGlassDetector { get; set; }

        [DataMember] public double MeasurementHeadDiameter { get; set; }

        [DataMember] public double MeasurementSpotDiameter { get; set; }

        [DataMember] public DigitalOutConfiguration HardwareTriggerBits { get; set; }

        [DataMember] public double GlassDetectorDelay { get; set; }

        [DataMember] public double GlassDetectorSpotDiameter { get; set; }

        [DataMember] public int GlassDetectorCount { get; set; }

        [DataMember] public double GlassDetector1ParallelOffset { get; set; }

        [DataMember] public double GlassDetector1OrthogonalOffset { get; set; }

        [DataMember] public double GlassDetector2ParallelOffset { get; set; }

        [DataMember] public double GlassDetector2OrthogonalOffset { get; set; }

        [DataMember] public double GlassDetector3ParallelOffset { get; set; }

        [DataMember] public double GlassDetector3OrthogonalOffset { get; set; }

        [DataMember] public double GlassDetector4ParallelOffset { get; set; }

        [DataMember] public double GlassDetector4OrthogonalOffset { get; set; }

        [DataMember] public bool HasSwivelingWhiteReference { get; set; }

        [DataMember] public double ReferencePositionBlack { get; set; }

        [DataMember] public double ReferencePositionWhiteDiffuse { get; set; }

        [DataMember] public double ReferencePositionWhiteMirror { get; set; }
    }
}
