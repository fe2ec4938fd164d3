using System.Collections.Generic;
using EvraFen.Data;

namespace EvraFen.ReportGenerator
{
    /// <summary>
    /// This collection contains the report data of all filters of a report.
    /// </summary>
    public class ReportDataCollection : List<ReportData>
    {
        /// <summary>
        /// Properties shared by every issue of the report, for example the process graph image.
        /// </summary>
        public IssueCustomFieldCollection AdditionalProperties { get; set; }

        public ReportDataCollection()
        {
            AdditionalProperties = new IssueCustomFieldCollection();
        }
    }
}
