namespace CALREFEN.Driver.Data
{
    using CALREFEN.Driver.Data;
    using System.Runtime.Serialization;

    /// <summary>
    /// Adds the reference positions and the swiveling white reference to the geometry and glass
    /// detector properties.
    /// </summary>
    public interface IGarmerioSpectralUnitProperties : IBasicGarmerioUnitProperties, IGlassDetectorProperties
    {
        /// <summary>
        ///     Gets a value which indicated if the measurement head has a swiveling white reference.
        /// </summary>
        [DataMember(Name = "HasSwivelingWhiteReference")]
        bool HasSwivelingWhiteReference { get; set; }

        /// <summary>
        ///     Gets a value which indicates the position of the black reference.
        /// </summary>
        [DataMember(Name = "ReferencePositionBlack")]
        double ReferencePositionBlack { get; set; }

        /// <summary>
        ///     The type of white reference to set
        /// </summary>
        [DataMember(Name = "ReferencePositionWhiteDiffuse")]
        double ReferencePositionWhiteDiffuse { get; set; }

        /// <summary>
        ///     Gets a value which indicates the position of the white reference for <see cref="ReferenceStandardType.Mirror" />.
        /// </summary>
        [DataMember(Name = "ReferencePositionWhiteMirror")]
        double ReferencePositionWhiteMirror { get; set; }
    }
}
