/*
 * Holds the Args text and UseSimConfig flag of a support request's run; ToString quotes Args, so a
 * null Args prints as Args: "".
 */
using System.Runtime.Serialization;

namespace CALREFEN.Common.Data
{
  /// <summary>
  /// Support request run configuration.
  /// </summary>
  [DataContract]
  public class SupportRequestRunConfigurationData
  {
    [DataMember]
    public string Args { get; set; }

    [DataMember]
    public bool UseSimConfig { get; set; }

    public override string ToString()
    {
      return $"Args: \"{Args}\", UseSimConfig: {UseSimConfig}";
    }
  }
}
