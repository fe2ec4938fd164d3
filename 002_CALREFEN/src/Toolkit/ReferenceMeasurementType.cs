using CALREFEN.Babel;
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Reference measurement flags.
    /// </summary>
    [Flags]
    [DataContract]
    public enum ReferenceMeasurementType
    {
        /// <summary>
        /// The reference measurement was done with an external white standard.
        /// </summary>
        [LocalizedDescription("External White")]
        [EnumMember]
        ExternalMax = 0x2,
        /// <summary>
        /// The reference measurement was done with matte black.
        /// </summary>
        [LocalizedDescription("External Black")]
        [EnumMember]
        ExternalMin = 0x4,
        /// <summary>
        /// Internal reference.
        /// </summary>
        [LocalizedDescription("Internal")]
        [EnumMember]
        Internal = 0x10,
        /// <summary>
        /// Any external.
        /// </summary>
        [LocalizedDescription("External")]
        [EnumMember]
        External = ExternalMax | ExternalMin,
        /// <summary>
        /// All.
        /// </summary>
        [LocalizedDescription("All")]
        [EnumMember]
        All = ExternalMax | ExternalMin | Internal,
    }
}
