using CALREFEN.Babel;

namespace CALREFEN.Common.Data
{
  /// <summary>
  /// An enumeration of predefined rotations describing a quarter circle rotation with a reference point.
  /// (Interpretation: An object has to be rotated around a virtual or hypothetical reference point in counter clock-wise direction.)
  /// </summary>
  public enum NamedRotation
  {
    /// <summary>
    /// No rotation.
    /// </summary>
    [LocalizedDescription("NamedRotation_None")]
    None = 0,
    /// <summary>
    /// An object has to be rotated counter clock-wise rotation by 90°.
    /// </summary>
    [ShortName("NamedRotation_Counterclockwise_Short")]
    [LocalizedDescription("NamedRotation_Counterclockwise")]
    Counterclockwise = 90,
    /// <summary>
    /// An object has to be rotated counter clock-wise rotation by 180°.
    /// </summary>
    [ShortName("NamedRotation_Flip_Short")]
    [LocalizedDescription("NamedRotation_Flip")]
    Flip = 180,
    /// <summary>
    /// An object has to be rotated counter clock-wise rotation by 270°.
    /// </summary>
    [ShortName("NamedRotation_Clockwise_Short")]
    [LocalizedDescription("NamedRotation_Clockwise")]
    Clockwise = 270,
  }
}
