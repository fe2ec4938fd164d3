using System;
using System.Xml.Serialization;
using EvraFen.Xml;

namespace EvraFen.ReportGenerator
{
    /// <summary>
    /// Contains the configuration for a report.
    /// </summary>
    [Serializable]
    public class ReportConfig : XmlSerializableFileBase<ReportConfig>
    {
        /// <summary>
        /// Contains the title of the PDF report.
        /// </summary>
        [XmlElement("Title")]
        public string Title { get; set; }

        [XmlElement("Subtitle")]
        public string Subtitle { get; set; }

        /// <summary>
        /// Contains a watermark that is displayed in the background of the document.
        /// </summary>
        [XmlElement("Watermark")]
        public string Watermark { get; set; }

        /// <summary>
        /// Contains the name of the HTML report template file without extension.
        /// </summary>
        [XmlElement("Template")]
        public string Template { get; set; }

        [XmlElement("ProjectManager")]
        public string ProjectManager { get; set; }

        [XmlElement("SystemsEngineer")]
        public string SystemsEngineer { get; set; }

        [XmlElement("ProductManager")]
        public string ProductManager { get; set; }

        [XmlElement("CreateIssueLinks")]
        public bool CreateIssueLinks { get; set; }

        [XmlElement("DefaultProject")]
        public string DefaultProject { get; set; }

        [XmlElement("DefaultWorkspace")]
        public string DefaultWorkspace { get; set; }

        [XmlElement("DefaultTypes")]
        public string DefaultTypes { get; set; }

        [XmlElement("DefaultStatuses")]
        public string DefaultStatuses { get; set; }

        [XmlElement("DefaultVersions")]
        public string DefaultVersions { get; set; }

        [XmlElement("DefaultComponents")]
        public string DefaultComponents { get; set; }

        [XmlElement("DefaultSortField")]
        public string DefaultSortField { get; set; }

        [XmlElement("DefaultSortOrder")]
        public string DefaultSortOrder { get; set; }

        /// <summary>
        /// Contains the definition of a collection of issue filters.
        /// </summary>
        [XmlElement("Filter")]
        public ReportFilterCollection Filter { get; set; }

        /// <summary>
        /// Contains the date and time, the report was created.
        /// </summary>
        [XmlIgnore]
        public DateTime ReportDateTime { get; set; }

        /// <summary>
        /// Returns the report date.
        /// </summary>
        [XmlIgnore]
        public string ReportDate { get { return string.Format("{0:D2}.{1:D2}.{2:D4}", ReportDateTime.Day, ReportDateTime.Month, ReportDateTime.Year); } }

        /// <summary>
        /// Returns the report time.
        /// </summary>
        [XmlIgnore]
        public string ReportTime { get { return string.Format("{0:D2}:{1:D2}:{2:D2}", ReportDateTime.Hour, ReportDateTime.Minute, ReportDateTime.Second); } }

        /// <summary>
        /// Every string starts empty rather than null, so later Equals and IsNullOrWhiteSpace calls
        /// do not fail on a missing element. SystemsEngineer is not set and stays null.
        /// </summary>
        public ReportConfig()
        {
            Title = string.Empty;
            Subtitle = string.Empty;
            Watermark = string.Empty;
            Template = string.Empty;
            ProjectManager = string.Empty;
            ProductManager = string.Empty;
            CreateIssueLinks = true;
            DefaultProject = string.Empty;
            DefaultWorkspace = string.Empty;
            DefaultTypes = string.Empty;
            DefaultStatuses = string.Empty;
            DefaultVersions = string.Empty;
            DefaultComponents = string.Empty;
            DefaultSortField = string.Empty;
            DefaultSortOrder = string.Empty;
            Filter = new ReportFilterCollection();
            // Overwritten with the load time when a configuration is read from a GRX file.
            ReportDateTime = DateTime.Now;
        }

        /// <summary>
        /// Runs after loading. Pflichtenheft configurations always render their first filter into
        /// the Issues target, so a file without filters throws.
        /// </summary>
        protected override ReportConfig UpdateLoadedInstance(ReportConfig instance)
        {
            if (instance == null) return null;

            // das Pflichtenheft bekommt ein Issues-Target
            if (instance.Template.Equals("Pflichtenheft"))
                instance.Filter[0].HtmlTarget = "Issues";

            return instance;
        }
    }
}
