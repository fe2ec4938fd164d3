/*
 * Plain serializable bag of interpolation options with no logic of its own; nothing here checks
 * that the start wavelength lies below the end wavelength or that the step width is positive, so
 * readers get whatever was set or deserialized.
 */
using CALREFEN.Driver.Core;
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Driver.Core
{
    [Serializable]
    [DataContract(Name = nameof(InterpolationSettings))]
    public class InterpolationSettings : IInterpolationSettings
    {
        /// <summary>
        /// Contract names come from nameof, so renaming a property also renames its serialized key,
        /// and data written under the old name would no longer map onto it.
        /// </summary>
        [DataMember(Name = nameof(UseInterpolatedResultWavelengths))]
        public bool UseInterpolatedResultWavelengths { get; set; }
        [DataMember(Name = nameof(InterpolatedWaveAutoDetect))]
        public bool InterpolatedWaveAutoDetect { get; set; }
        [DataMember(Name = nameof(InterpolatedStartWave))]
        public double InterpolatedStartWave { get; set; }
        [DataMember(Name = nameof(InterpolatedEndWave))]
        public double InterpolatedEndWave { get; set; }
        [DataMember(Name = nameof(InterpolatedStepWidth))]
        public double InterpolatedStepWidth { get; set; }
        [DataMember(Name = nameof(MergeWavelength))]
        public double MergeWavelength { get; set; }
        [DataMember(Name = nameof(IgnoreExternalRanges))]
        public bool IgnoreExternalRanges { get; set; }
    }
}
