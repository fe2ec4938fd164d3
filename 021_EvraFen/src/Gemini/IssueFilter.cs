/*
 * Holds the settings that GetIssues(IssueFilter) reads to choose and query issues; Mode decides
 * which of the other fields are used, and text fields default to empty strings rather than null.
 */
namespace EvraFen.Gemini
{
    using System.Collections.Generic;
    using EvraFen.Data;

    public class IssueFilter
    {
        public FilterMode Mode { get; set; } = FilterMode.Project;

        public int ReportedByUserId { get; set; }

        public string HtmlTarget { get; set; } = string.Empty;

        public string Project { get; set; } = string.Empty;

        /// <summary>
        /// Read only in Workspace mode, where it must hold a numeric workspace number.
        /// </summary>
        public string Workspace { get; set; } = string.Empty;

        public string Types { get; set; } = string.Empty;

        public string Statuses { get; set; } = string.Empty;

        public string Versions { get; set; } = string.Empty;

        public string Components { get; set; } = string.Empty;

        public List<int> ReportedBy { get; set; } = new List<int>();

        public string Resources { get; set; } = string.Empty;

        public bool IncludeClosed { get; set; } = true;

        public string SortField { get; set; } = string.Empty;

        public string SortOrder { get; set; } = string.Empty;

        public string FileName { get; set; } = string.Empty;

        /// <summary>
        /// Lines read in Csv mode; unlike the text fields it has no default and stays null until
        /// set.
        /// </summary>
        public string[] CsvContent { get; set; }

        public string IssueList { get; set; } = string.Empty;

        public List<IssueCustomFieldFilter> CustomFieldFilters { get; set; } = new List<IssueCustomFieldFilter>();

        public List<Issue> IssuesFromExcelFile { get; set; }
    }
}
