using CALREFEN.Common.Reflection;

namespace CALREFEN.Driver.Data
{
    /// <summary>
    /// Standard Types of a reference standard used to quickly and efficiently calibrate or verify the accuracy of our instruments.
    /// </summary>
    [ReflectionKnownType(ReflectionScope.Global)]
    public enum ReferenceStandardType
    {
        /// <summary>
        /// Where a majority of the incoming energy reflected off the surface stay in a single direction, outgoing in the opposite direction from which the energy was incident.
        /// </summary>
        Mirror,

        /// <summary>
        /// Where the incoming energy refracts, changing direction due to differences in speed of travel of radiation through the media it was incident on.
        /// </summary>
        Diffuse
    }
}
