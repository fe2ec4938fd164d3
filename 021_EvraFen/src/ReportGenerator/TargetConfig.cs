/*
 * Describes one HTML output target: the target and table-of-contents names, the template file
 * names used for sections and issues, and switches for QR codes, a process graph and a role list.
 * The constructor sets defaults, and Clone copies every property into a new instance.
 */
using System.Xml.Serialization;

namespace EvraFen.ReportGenerator
{
  [System.Serializable()]
  public class TargetConfig
  {
    [XmlElement("HtmlTarget")]
    public string HtmlTarget { get; set; }

    [XmlElement("TocTarget")]
    public string TocTarget { get; set; }

    [XmlElement("SectionTemplate")]
    public string SectionTemplate { get; set; }

    [XmlElement("SectionCaptionTemplate")]
    public string SectionCaptionTemplate { get; set; }

    [XmlElement("SingleSectionIssueTemplate")]
    public string SingleSectionIssueTemplate { get; set; }

    [XmlElement("SubSectionIssueTemplate")]
    public string SubSectionIssueTemplate { get; set; }

    [XmlElement("TocSectionCaptionTemplate")]
    public string TocSectionCaptionTemplate { get; set; }

    [XmlElement("TocSingleSectionIssueTemplate")]
    public string TocSingleSectionIssueTemplate { get; set; }

    [XmlElement("TocSubSectionIssueTemplate")]
    public string TocSubSectionIssueTemplate { get; set; }

    /* Furter propreties */

    [XmlElement("CreateQRCodeForIssueUrl")]
    public bool CreateQRCodeForIssueUrl { get; set; }

    [XmlElement("CreateProcessGraph")]
    public bool CreateProcessGraph { get; set; }

    [XmlElement("ProcessGraphMaxHeight")]
    public uint ProcessGraphMaxHeight { get; set; }

    [XmlElement("ProcessGraphMaxWidth")]
    public uint ProcessGraphMaxWidth { get; set; }

    [XmlElement("CreateRoleList")]
    public bool CreateRoleList { get; set; }

    public TargetConfig()
    {
      // SectionTemplate is the only property not set here, so it stays null unless configured.
      HtmlTarget = "Issues";
      TocTarget = "TocIssues";
      SectionCaptionTemplate = "SectionCaption.html";
      SingleSectionIssueTemplate = "SingleSectionIssue.html";
      SubSectionIssueTemplate = "SubSectionIssue.html";
      TocSectionCaptionTemplate = "TocSectionCaption.html";
      TocSingleSectionIssueTemplate = "TocSingleSectionIssue.html";
      TocSubSectionIssueTemplate = "TocSubSectionIssue.html";
      CreateQRCodeForIssueUrl = false;
      CreateProcessGraph = false;
      // The graph size limits are unsigned, so no negative limit can be stored, and both start at
      // 0.
      ProcessGraphMaxHeight = 0;
      ProcessGraphMaxWidth = 0;
      CreateRoleList = false;
    }

    /// <summary>
    /// Every property is a string, bool or uint, so the copy shares no mutable state with the
    /// original.
    /// </summary>
    public TargetConfig Clone()
    {
      return new TargetConfig()
             {
               HtmlTarget = HtmlTarget,
               TocTarget = TocTarget,
               SectionTemplate = SectionTemplate,
               SectionCaptionTemplate = SectionCaptionTemplate,
               SingleSectionIssueTemplate = SingleSectionIssueTemplate,
               SubSectionIssueTemplate = SubSectionIssueTemplate,
               TocSectionCaptionTemplate = TocSectionCaptionTemplate,
               TocSingleSectionIssueTemplate = TocSingleSectionIssueTemplate,
               TocSubSectionIssueTemplate = TocSubSectionIssueTemplate,
               CreateQRCodeForIssueUrl = CreateQRCodeForIssueUrl,
               CreateProcessGraph = CreateProcessGraph,
               ProcessGraphMaxHeight = ProcessGraphMaxHeight,
               ProcessGraphMaxWidth = ProcessGraphMaxWidth,
               CreateRoleList = CreateRoleList
             };
    }

    public override string ToString()
    {
      // Identifies a target by its two names; with the defaults this gives "HtmlTarget 'Issues' |
      // TocTarget 'TocIssues'".
      return string.Format("HtmlTarget '{0}' | TocTarget '{1}'", HtmlTarget, TocTarget);
    }
  }
}
