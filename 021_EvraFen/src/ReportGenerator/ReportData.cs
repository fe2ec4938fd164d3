using System;
using System.Collections.Generic;
using System.Linq;
using EvraFen.Data;

namespace EvraFen.ReportGenerator
{
    /// <summary>
    /// This class contains the report filter and the issues (result of the filter).
    /// </summary>
    public class ReportData
    {
        /// <summary>
        /// Contains the report filter.
        /// </summary>
        public ReportFilter Filter { get; set; }

        /// <summary>
        /// Contains the issues included in the report (result of the filter).
        /// </summary>
        public List<Issue> Issues { get; set; }

        /// <summary>
        /// Creates a new instance of ReportData.
        /// </summary>
        /// <param name="filter">Contains the report filter.</param>
        /// <param name="issues">Contains the issues included in the report (result of the filter).</param>
        public ReportData(ReportFilter filter, List<Issue> issues)
        {
            // The list is stored as given, so later changes to issues such as chapters or
            // properties are visible through it.
            Filter = filter;
            Issues = issues;
        }

        #region ToString

        /// <summary>
        /// Generates a string containing the target name and the number of issues.
        /// </summary>
        public override string ToString()
        {
            // Throws if Filter or Issues is null.
            return String.Format("{0} ({1})", Filter.HtmlTarget, Issues.Count);
        }

        #endregion
    }
}
