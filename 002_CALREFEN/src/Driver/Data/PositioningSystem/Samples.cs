/*
 * Serializable sample shapes placed at a 2D position: the abstract base supplies position-based
 * equality and hashing, and RectangularSample adds length, width, a millimetre bounding rectangle
 * and a copy method. KnownType and XmlInclude let serializers handle a Sample-typed member that
 * holds a RectangularSample.
 */
using System;
using CALREFEN.Math;
using CALREFEN.Common;
using CALREFEN.FrameworkTypes;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Data.PositioningSystem {
  [System.Serializable]
  [System.Runtime.Serialization.KnownType(typeof(RectangularSample))]
  [System.Xml.Serialization.XmlInclude(typeof(RectangularSample))]
  [System.Runtime.Serialization.DataContract]
  public abstract class Sample : IEquatable<Sample>, ICloneable<Sample> {

    [System.Runtime.Serialization.DataMember]
    public Point2D Position { get; set; }

    protected Sample() {
      Position = new Point2D();
    }

    public abstract Rect GetBoundsMm();

    public abstract Sample Clone();

    public override int GetHashCode() => Position.X.SiValue.GetHashCode() ^ Position.Y.SiValue.GetHashCode();

    public override bool Equals(object obj) {
      if (obj == this) { return true; }
      if (obj == null) { return false; }
      return Equals(obj as Sample);
    }

    public virtual bool Equals(Sample r) =>
        r != null
      && Position.X == r.Position.X
      && Position.Y == r.Position.Y;

    object ICloneable.Clone() => this.Clone();
  }

  [System.Serializable]
  [System.Runtime.Serialization.DataContract]
  public class RectangularSample : Sample {

    [System.Runtime.Serialization.DataMember]
    public Length Length { get; set; }
    [System.Runtime.Serialization.DataMember]
    public Length Width { get; set; }

    /// <summary>
    /// Multiplies SI values (metres) by 1000 to get millimetres, so a Length of 0.25 gives a
    /// rectangle dimension of 250.
    /// </summary>
    public override Rect GetBoundsMm() => new Rect(
      Position.X.SiValue * 1000,
      Position.Y.SiValue * 1000,
      Length.SiValue * 1000,
      Width.SiValue * 1000
    );

    /// <summary>
    /// Position is duplicated through its own Clone method and a null position stays null; Length
    /// and Width are assigned as they are.
    /// </summary>
    public override Sample Clone() => new RectangularSample() {
      Length = this.Length,
      Width = this.Width,
      Position = this.Position == null ? null : this.Position.Clone()
    };

    /// <summary>
    /// The other object must be a RectangularSample; position is then compared through the base,
    /// followed by length and width.
    /// </summary>
    public override bool Equals(Sample r) =>
    r is RectangularSample rs
      && base.Equals(r)
      && Length == rs.Length
      && Width == rs.Width;
  }
}
