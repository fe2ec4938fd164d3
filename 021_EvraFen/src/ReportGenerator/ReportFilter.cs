/*
 * Holds the XML-serializable settings of one report filter and converts them to and from
 * IssueFilter, mapping the shared fields member by member in both directions.
 * ApplyDefaultProperties fills blank selection strings from a ReportConfig, so defaults apply only
 * where the saved filter leaves a value empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using EvraFen.Data;
using EvraFen.Gemini;

namespace EvraFen.ReportGenerator
{
  /// <summary>
  /// ChapterMode, ChapterSection and ChapterTitel exist only here; the IssueFilter constructor and
  /// ToGeminiIssueFilter neither read nor write them, so they keep their defaults when built from
  /// an IssueFilter.
  /// </summary>
  [System.Serializable]
  public class ReportFilter
  {
    [XmlElement("ChapterMode")]
    public ChapterMode ChapterMode { get; set; }

    [XmlElement("HtmlTarget")]
    public string HtmlTarget { get; set; } = string.Empty;

    [XmlElement("Mode")]
	  public FilterMode Mode { get; set; } = FilterMode.Project;

    [XmlElement("ChapterSection")]
    public string ChapterSection { get; set; } = string.Empty;

    [XmlElement("ChapterTitel")]
    public string ChapterTitel { get; set; } = string.Empty;

    [XmlElement("Project")]
    public string Project { get; set; } = string.Empty;

    [XmlElement("Workspace")]
    public string Workspace { get; set; } = string.Empty;

    [XmlElement("Types")]
    public string Types { get; set; } = string.Empty;

    [XmlElement("Statuses")]
    public string Statuses { get; set; } = string.Empty;

    [XmlElement("Versions")]
    public string Versions { get; set; } = string.Empty;

    [XmlElement("Components")]
    public string Components { get; set; } = string.Empty;

    /// <summary>
    /// XmlElement on a list writes each id as its own ReportedBy element with no wrapper element,
    /// and CustomField below is written the same way.
    /// </summary>
    [XmlElement("ReportedBy")]
    public List<int> ReportedBy { get; set; } = new List<int>();

    [XmlElement("ReportedByUserId")]
    public int ReportedByUserId { get; set; }

    [XmlElement("Resources")]
    public string Resources { get; set; } = string.Empty;
    
    [XmlElement("IncludeClosed")]
    public bool IncludeClosed { get; set; } = true;

    [XmlElement("SortField")]
    public string SortField { get; set; } = string.Empty;

    [XmlElement("SortOrder")]
    public string SortOrder { get; set; } = string.Empty;

    [XmlElement("CustomField")]
    public List<CustomFieldFilter> CustomFields { get; set; } = new List<CustomFieldFilter>();

    [XmlElement("IssueList")]
    public string IssueList { get; set; } = string.Empty;

    [XmlElement("FileName")]
    public string FileName { get; set; } = string.Empty;

    /// <summary>
    /// XmlIgnore keeps this and IssuesFromExcelFile out of the XML, so after a save and reload they
    /// are null and must be supplied again.
    /// </summary>
    [XmlIgnore]
    public string[] CsvContent { get; set; }

    [XmlIgnore]
    public List<Issue> IssuesFromExcelFile { get; set; }

    public ReportFilter()
    {
    }

    /// <summary>
    /// Copies every shared member directly except the custom field filters, which are rebuilt as
    /// new CustomFieldFilter objects, one for each source entry.
    /// </summary>
    public ReportFilter(IssueFilter filter)
    {
      HtmlTarget = filter.HtmlTarget;
      Mode = filter.Mode;
      Project = filter.Project;
      Workspace = filter.Workspace;
      Types = filter.Types;
      Statuses = filter.Statuses;
      Versions = filter.Versions;
      Components = filter.Components;
      ReportedBy = filter.ReportedBy;
      ReportedByUserId = filter.ReportedByUserId;
      Resources = filter.Resources;
      IncludeClosed = filter.IncludeClosed;
      SortField = filter.SortField;
      SortOrder = filter.SortOrder;
      IssueList = filter.IssueList;
      FileName = filter.FileName;
      CsvContent = filter.CsvContent;
      IssuesFromExcelFile = filter.IssuesFromExcelFile;

      CustomFields = filter.CustomFieldFilters.Select(f => new CustomFieldFilter(f)).ToList();
    }

    /// <summary>
    /// Mirrors the IssueFilter constructor: the same members are mapped back, and each
    /// CustomFieldFilter converts itself through ToGeminiIssueCustomFieldFilter.
    /// </summary>
    public IssueFilter ToGeminiIssueFilter()
    {
      return new IssueFilter
      {
        HtmlTarget = HtmlTarget,
        Mode = Mode,
        Project = Project,
        Workspace = Workspace,
        Types = Types,
        Statuses = Statuses,
        Versions = Versions,
        Components = Components,
        ReportedBy = ReportedBy,
        ReportedByUserId = ReportedByUserId,
        Resources = Resources,
        IncludeClosed = IncludeClosed,
        SortField = SortField,
        SortOrder = SortOrder,
        IssueList = IssueList,
        FileName = FileName,
        CsvContent = CsvContent,
        IssuesFromExcelFile = IssuesFromExcelFile,

        CustomFieldFilters = CustomFields.Select(f => f.ToGeminiIssueCustomFieldFilter()).ToList()
      };
    }

    /// <summary>
    /// Only empty or whitespace values are replaced, so a Project of "  " becomes
    /// reportConfig.DefaultProject while "Core" is kept. Resources, IssueList, ReportedBy, Mode and
    /// IncludeClosed are never given defaults here.
    /// </summary>
    public void ApplyDefaultProperties(ReportConfig reportConfig)
    {
      if (string.IsNullOrWhiteSpace(Project))
      {
        Project = reportConfig.DefaultProject;
      }

      if (string.IsNullOrWhiteSpace(Workspace))
      {
        Workspace = reportConfig.DefaultWorkspace;
      }

      if (string.IsNullOrWhiteSpace(Types))
      {
        Types = reportConfig.DefaultTypes;
      }

      if (string.IsNullOrWhiteSpace(Statuses))
      {
        Statuses = reportConfig.DefaultStatuses;
      }

      if (string.IsNullOrWhiteSpace(Versions))
      {
        Versions = reportConfig.DefaultVersions;
      }

      if (string.IsNullOrWhiteSpace(Components))
      {
        Components = reportConfig.DefaultComponents;
      }

      if (string.IsNullOrWhiteSpace(SortField))
      {
        SortField = reportConfig.DefaultSortField;
      }

      if (string.IsNullOrWhiteSpace(SortOrder))
      {
        SortOrder = reportConfig.DefaultSortOrder;
      }
    }
  }
}
