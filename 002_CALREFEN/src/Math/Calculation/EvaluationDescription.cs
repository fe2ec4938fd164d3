using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Math.Calculation
{
  /// <summary>
  /// A description of the evaluation settings for a specified <see cref="ResultDescription"/>
  /// </summary>
  [Serializable]
  [DataContract]
  [XmlInclude(typeof (NumericalEvaluationDescription))]
  [KnownType(typeof (NumericalEvaluationDescription))]
  [XmlInclude(typeof (OMSNumericalEvaluationDescription))]
  [KnownType(typeof(OMSNumericalEvaluationDescription))]
  [KnownType(typeof(SpectralEvaluationDescription))]
  [XmlInclude(typeof(SpectralEvaluationDescription))]
  [XmlInclude(typeof(ComplexEvaluationDescription))]
  [KnownType(typeof(ComplexEvaluationDescription))]
  public abstract class EvaluationDescription : ICloneable<EvaluationDescription>
  {
    /// <summary>
    /// Gets a value that indicates if a <see cref="EvaluationDescription"/> is default based on the settings that are stored inside the instance.
    /// </summary>
    [XmlIgnore]
    [IgnoreDataMember]
    public abstract bool IsDefault { get; }

    /// <summary>
    /// Resets an <see cref="EvaluationDescription"/> to default settings
    /// </summary>
    public abstract void Reset();

    /// <summary>
    /// Gets or sets a value indicating if the statistic is enabled
    /// </summary>
    [DataMember]
    [XmlElement("IsEnabled")]
    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// Gets or sets the references <see cref="ResultDescription"/>
    /// </summary>
    [DataMember(Name = "Result")]
    [XmlElement("Result")]
    public ResultDescription Result { get; set; }

    /// <summary>
    /// Each subtype must provide its own copy, since the base type cannot copy derived settings.
    /// </summary>
    public abstract EvaluationDescription Clone();

    /// <summary>
    /// Saves an <see cref="EvaluationDescription"/> using the underlying <see cref="System.IO.BinaryWriter"/>
    /// </summary>
    /// <param name="writer"></param>
    public abstract void Save(BinaryWriter writer);

    /// <summary>
    /// The untyped ICloneable call goes to the subtype's Clone.
    /// </summary>
    object ICloneable.Clone()
    {
      return Clone();
    }
  }
}
