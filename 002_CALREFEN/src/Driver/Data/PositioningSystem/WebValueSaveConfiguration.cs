/*
 * Save rule for web values: a mode plus an every-Nth count and a spacing length, with a
 * localizable summary, value equality and a copy method. Nth defaults to 10 and Length to 1 metre.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Math;

namespace CALREFEN.Driver.Data.PositioningSystem {
  [System.Serializable]
  [DataContract]
  public class WebValueSaveConfiguration : ICloneable<WebValueSaveConfiguration> {

    [DataMember]
    public WebValueSaveMode Mode { get; set; }
    [DataMember]
    public int Nth { get; set; } = 10;
    [DataMember]
    public Length Length { get; set; } = new Length(1, LengthUnit.Meter);

    public WebValueSaveConfiguration() { }
    public WebValueSaveConfiguration(WebValueSaveMode mode, int nth, Length length) {
      this.Mode = mode;
      this.Nth = nth;
      this.Length = length;
    }

    /// <summary>
    /// EveryNth shows the count and EveryLength the length beside the mode text; any other mode
    /// shows only its own text and ignores Nth and Length.
    /// </summary>
    public LocalizableText ToLocalizableText() {
      switch(Mode) {
        case WebValueSaveMode.EveryNth:
          return new LocalizableText(false, "{0}, {1}", WebValueSaveMode.EveryNth.ToLocalizableText(), Nth);
        case WebValueSaveMode.EveryLength:
          return new LocalizableText(false, "{0}, {1}", WebValueSaveMode.EveryLength.ToLocalizableText(), Length);
        default:
          return Mode.ToLocalizableText();
      }
    }

    protected bool Equals(WebValueSaveConfiguration other) => Mode == other.Mode && Nth == other.Nth && Length == other.Length;

    public override bool Equals(object obj) {
      if(obj == null) return false;
      if(ReferenceEquals(this, obj)) return true;
      // Comparing GetType keeps a derived instance from equaling a base one before the fields are
      // compared.
      return obj.GetType() == GetType() && Equals((WebValueSaveConfiguration) obj);
    }

    /// <summary>
    /// Mixes mode, Nth and the length hash with the multiplier 397, using the same fields that
    /// Equals compares.
    /// </summary>
    public override int GetHashCode() => (((int) Mode * 397) ^ Nth)*397 ^ Length.GetHashCode();

    public WebValueSaveConfiguration Clone() => new WebValueSaveConfiguration(Mode, Nth, Length);

    object ICloneable.Clone() => Clone();
  }
}
