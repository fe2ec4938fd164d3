/*
 * A list of ReportFilter objects under its own type name, with nothing added.
 */
using System.Collections.Generic;

namespace EvraFen.ReportGenerator
{
  public class ReportFilterCollection : List<ReportFilter>
  {
    public ReportFilterCollection()
	  {
	  }
  }
}
