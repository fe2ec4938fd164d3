using CALREFEN.Babel;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Named rotations
    /// </summary>
    public enum NamedRotation
    {
        /// <summary>
        /// No rotation
        /// </summary>
        [LocalizedDescription(nameof(NamedRotation) + "_" + nameof(None))]
        None = 0,
        /// <summary>
        /// The counterclokwise rotation e.g. 90°
        /// </summary>
        [LocalizedDescription(nameof(NamedRotation) + "_" + nameof(Counterclockwise))]
        [ShortName(nameof(NamedRotation) + "_" + nameof(Counterclockwise) + "_Short")]
        Counterclockwise = 90,
        /// <summary>
        /// The flip e.g 180°
        /// </summary>
        [LocalizedDescription(nameof(NamedRotation) + "_" + nameof(Flip))]
        [ShortName(nameof(NamedRotation) + "_" + nameof(Flip) + "_Short")]
        Flip = 180,
        /// <summary>
        /// The clockwise rotation e.g. 270°
        /// </summary>
        [LocalizedDescription(nameof(NamedRotation) + "_" + nameof(Clockwise))]
        [ShortName(nameof(NamedRotation) + "_" + nameof(Clockwise) + "_Short")]
        Clockwise = 270
    }
}
