/*
 * A list of TargetConfig objects under its own type name, with nothing added.
 */
using System.Collections.Generic;

namespace EvraFen.ReportGenerator
{
  public class TargetConfigCollection : List<TargetConfig>
  {
    public TargetConfigCollection()
    {
    }
  }
}
