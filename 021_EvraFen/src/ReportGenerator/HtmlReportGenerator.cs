/*
 * Fills an HTML report template from a template folder with report-level values, renders the
 * issues of each report data item into the placeholder named by that item's target configuration,
 * and writes the result as a UTF-16 file. The constructor loads config.xml and the optional
 * translation file from TemplateDirectory\TemplateName, so both must already be set when those
 * loads run. CreateHtmlReport reads the role templates and any extra .html files, groups issues
 * into chapters, and builds body and table-of-contents HTML side by side. Every substitution goes
 * through SetProperty, which translates the value once and fills four variants of each {{Name}}
 * placeholder.
 */
using EvraFen.Data;
using EvraFen.Utilities;
using EvraFen.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace EvraFen.ReportGenerator
{
    public class HtmlReportGenerator
    {
        private const string HtmlTemplateFileName = "Template.html";

        private const string HeaderTemplateFileName = "Header.html";

        private const string FooterTemplateFileName = "Footer.html";

        public const string DefaultTemplateDirectoryName = "Templates";

        public const string DefaultWkHtmlToPdfDirectoryName = "wkhtmltopdf";

        /// <summary>
        /// Resolves to a "Templates" folder next to the running assembly's file; the constructor
        /// does not use it and takes the template directory as an argument.
        /// </summary>
        public static string DefaultTemplateDirectory
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), DefaultTemplateDirectoryName);
            }
        }

        /// <summary>
        /// Delegates to the converter so both classes resolve the same default folder next to the
        /// assembly.
        /// </summary>
        public static string DefaultWkHtmlToPdfDirectory
        {
            get
            {
                return HtmlToPdfConverter.DefaultWkHtmlToPdfDirectory;
            }
        }

        public string TemplateDirectory { get; set; }

        public string WkHtmlToPdfDirectory { get; set; }

        public TemplateConfig TemplateConfiguration { get; private set; }

        public TemplateTranslation Translation { get; private set; }

        public string TemplateName { get; set; }

        public string ReportTitle { get; set; }

        public string ReportSubtitle { get; set; }

        public string ReportWatermark { get; set; }

        public string ReportAuthor { get; set; }

        public DateTime ReportDateTime { get; set; }

        /// <summary>
        /// Built from the date components rather than a culture format, so the result is always
        /// day.month.year with day and month padded to two digits and the year to four.
        /// </summary>
        public string ReportDate
        {
            get
            {
                return string.Format("{0:D2}.{1:D2}.{2:D4}", ReportDateTime.Day, ReportDateTime.Month, ReportDateTime.Year);
            }
        }

        /// <summary>
        /// Hour comes from DateTime.Hour (0 to 23), so this is a 24-hour time with every part
        /// padded to two digits.
        /// </summary>
        public string ReportTime
        {
            get
            {
                return string.Format("{0:D2}:{1:D2}:{2:D2}", ReportDateTime.Hour, ReportDateTime.Minute, ReportDateTime.Second);
            }
        }

        public string ProjectManager { get; set; }

        public string SystemsEngineer { get; set; }
    
        public string ProductManager { get; set; }

        public bool CreateIssueLinks { get; set; }

        /// <summary>
        /// Read once by the constructor; later changes to TemplateDirectory or TemplateName do not
        /// reload the configuration.
        /// </summary>
        public string TemplateConfigurationFile
        {
            get
            {
                return this.GetTemplatePath("config.xml");
            }
        }

        public string HtmlTemplateFile
        {
            get
            {
                return this.GetTemplatePath(HtmlTemplateFileName);
            }
        }

        public string HeaderTemplateFile
        {
            get
            {
                return this.GetTemplatePath(HeaderTemplateFileName);
            }
        }

        public string FooterTemplateFile
        {
            get
            {
                return this.GetTemplatePath(FooterTemplateFileName);
            }
        }

        /// <summary>
        /// Optional: the constructor falls back to an empty TemplateTranslation when this file does
        /// not exist.
        /// </summary>
        public string TranslationFile
        {
            get
            {
                return this.GetTemplatePath("translation.babel");
            }
        }

        /// <summary>
        /// Gives the title, a space, then the timestamp as year-month-day_hour-minute-second, all
        /// zero-padded. It fills {{HtmlReportTitle}} and is the base of the default output file
        /// name.
        /// </summary>
        public string HtmlTitle
        {
            get
            {
                return $"{this.ReportTitle} {this.ReportDateTime.Year:D4}-{this.ReportDateTime.Month:D2}-{this.ReportDateTime.Day:D2}_{this.ReportDateTime.Hour:D2}-{this.ReportDateTime.Minute:D2}-{this.ReportDateTime.Second:D2}";
            }
        }

        /// <summary>
        /// Holds only a file name with no directory; CreateHtmlReport combines it with the output
        /// directory.
        /// </summary>
        public string HtmlReportFile
        {
            get
            {
                return FileUtility.RemoveInvalidFileNameCharacters(this.HtmlTitle) + ".html";
            }
        }
        /// <summary>
        /// Used by InsertReportProperties: a longer title is cut to this length minus 3 and "..."
        /// is appended, so the result is exactly this long. With 60, an 80-character title becomes
        /// its first 57 characters plus "...". A value below 3 makes Substring throw for any title
        /// longer than the limit.
        /// </summary>
        public int MaximumLengthForReportTitleWithLimitedLength { get; set; } = 60;

        /// <summary>
        /// Throws ArgumentNullException for a null reportConfig. The author is the logged-on user's
        /// name in upper case. Any error from loading config.xml surfaces here, not when the report
        /// is created.
        /// </summary>
        public HtmlReportGenerator(ReportConfig reportConfig, string templateDirectory, string wkHtmlToPdfDirectory)
        {
            if (reportConfig == null)
            {
                throw new ArgumentNullException("reportConfig");
            }
            // These assignments must run before the loads at the end, because
            // TemplateConfigurationFile and TranslationFile are built from TemplateDirectory and
            // TemplateName.
            this.TemplateDirectory = templateDirectory;
            this.WkHtmlToPdfDirectory = wkHtmlToPdfDirectory;
            this.TemplateName = reportConfig.Template;
            this.ReportTitle = reportConfig.Title;
            this.ReportSubtitle = reportConfig.Subtitle;
            this.ReportWatermark = reportConfig.Watermark;
            this.ReportAuthor = Environment.UserName.ToUpper();
            this.ProjectManager = reportConfig.ProjectManager;
            this.SystemsEngineer = reportConfig.SystemsEngineer;
            this.ProductManager = reportConfig.ProductManager;
            this.CreateIssueLinks = reportConfig.CreateIssueLinks;
            this.ReportDateTime = reportConfig.ReportDateTime;

            this.TemplateConfiguration = XmlSerializableFileBase<TemplateConfig>.Load(this.TemplateConfigurationFile);
            // Always leaves a translation object, so SetProperty can call Translate without a null
            // check.
            this.Translation = File.Exists(this.TranslationFile) ? TemplateTranslation.Load(this.TranslationFile) : new TemplateTranslation();
        }

        /// <summary>
        /// With TemplateDirectory "T" and TemplateName "Std", "config.xml" gives
        /// "T\Std\config.xml". A blank name gives the template folder itself; CreateHtmlReport uses
        /// that to list custom templates. Path.Combine throws ArgumentNullException if
        /// TemplateDirectory or TemplateName is null.
        /// </summary>
        private string GetTemplatePath(string templateFile)
        {
            if (string.IsNullOrWhiteSpace(templateFile))
            {
                return Path.Combine(this.TemplateDirectory, this.TemplateName);
            }
            return Path.Combine(this.TemplateDirectory, this.TemplateName, templateFile);
        }

        /// <summary>
        /// Uses the timestamped HtmlReportFile as the name, so each call at a different second
        /// writes a new file.
        /// </summary>
        public string CreateHtmlReport(ReportDataCollection reportData, string outputDirectory)
        {
            return this.CreateHtmlReport(reportData, outputDirectory, this.HtmlReportFile);
        }

        /// <summary>
        /// Returns the full path of the written file; an existing file at that path is overwritten.
        /// </summary>
        public string CreateHtmlReport(ReportDataCollection reportData, string outputDirectory, string htmlReportFileName)
        {
            // Whitespace-only input is rejected as well. The output directory is created before
            // the file name is checked, so a blank name still leaves the directory behind.
            if (string.IsNullOrWhiteSpace(outputDirectory))
            {
                throw new ArgumentNullException("outputDirectory");
            }
            if (!Directory.Exists(outputDirectory))
            {
                Directory.CreateDirectory(outputDirectory);
            }
            if (string.IsNullOrWhiteSpace(htmlReportFileName))
            {
                throw new ArgumentNullException("htmlReportFileName");
            }
            string htmlReportFile = Path.Combine(outputDirectory, htmlReportFileName);
            if (!File.Exists(this.HtmlTemplateFile))
            {
                throw new FileNotFoundException("Template file '" + this.HtmlTemplateFile + "' missing", this.HtmlTemplateFile);
            }
            string htmlTemplate = File.ReadAllText(this.HtmlTemplateFile);
            // Only the main template receives report-level values. Issue, caption and section HTML
            // inserted later is not passed through this call, so report placeholders inside those
            // templates stay as written.
            string htmlCode = this.InsertReportProperties(htmlTemplate);
            foreach (ReportData reportDataItem in reportData)
            {
                // An unknown target name aborts the whole report with a plain Exception before
                // anything is written.
                TargetConfig targetConfig = this.TemplateConfiguration.GetTargetConfig(reportDataItem.Filter.HtmlTarget);
                if (targetConfig == null)
                {
                    throw new Exception("Html Target '" + reportDataItem.Filter.HtmlTarget + "' not available. Please check your configuration in your GRX file");
                }
                // Chapter grouping happens only if a caption or sub-section issue template is
                // configured; otherwise every issue uses the single-section template.
                bool hasToc = !string.IsNullOrWhiteSpace(targetConfig.TocTarget);
                bool hasSubSections = !string.IsNullOrWhiteSpace(targetConfig.SectionCaptionTemplate) || !string.IsNullOrWhiteSpace(targetConfig.SubSectionIssueTemplate);
                string sectionTemplate = string.Empty;
                string sectionCaptionTemplate = string.Empty;
                string subSectionIssueTemplate = string.Empty;
                string tocSingleSectionIssueTemplate = string.Empty;
                string tocSectionCaptionTemplate = string.Empty;
                string tocSubSectionIssueTemplate = string.Empty;
                // The single-section template is mandatory. A blank name resolves to the template
                // folder itself, which File.Exists reports as missing, so FileNotFoundException is
                // thrown.
                string singleSectionIssueTemplateFile = this.GetTemplatePath(targetConfig.SingleSectionIssueTemplate);
                if (!File.Exists(singleSectionIssueTemplateFile))
                {
                    throw new FileNotFoundException("Template file '" + singleSectionIssueTemplateFile + "' missing", singleSectionIssueTemplateFile);
                }
                string singleSectionIssueTemplate = File.ReadAllText(singleSectionIssueTemplateFile);
                // Each optional template follows one pattern: it stays empty when not configured,
                // is read when configured, and throws FileNotFoundException when configured but
                // missing. The resolved paths are kept so the loop below can exclude them from the
                // custom templates.
                string sectionTemplateFile = null;
                if (!string.IsNullOrWhiteSpace(targetConfig.SectionTemplate))
                {
                    sectionTemplateFile = this.GetTemplatePath(targetConfig.SectionTemplate);
                    if (!File.Exists(sectionTemplateFile))
                    {
                        throw new FileNotFoundException("Template file '" + sectionTemplateFile + "' missing", sectionTemplateFile);
                    }
                    sectionTemplate = File.ReadAllText(sectionTemplateFile);
                }
                string sectionCaptionTemplateFile = null;
                if (!string.IsNullOrWhiteSpace(targetConfig.SectionCaptionTemplate))
                {
                    sectionCaptionTemplateFile = this.GetTemplatePath(targetConfig.SectionCaptionTemplate);
                    if (!File.Exists(sectionCaptionTemplateFile))
                    {
                        throw new FileNotFoundException("Template file '" + sectionCaptionTemplateFile + "' missing", sectionCaptionTemplateFile);
                    }
                    sectionCaptionTemplate = File.ReadAllText(sectionCaptionTemplateFile);
                }
                string subSectionIssueTemplateFile = null;
                if (!string.IsNullOrWhiteSpace(targetConfig.SubSectionIssueTemplate))
                {
                    subSectionIssueTemplateFile = this.GetTemplatePath(targetConfig.SubSectionIssueTemplate);
                    if (!File.Exists(subSectionIssueTemplateFile))
                    {
                        throw new FileNotFoundException("Template file '" + subSectionIssueTemplateFile + "' missing", subSectionIssueTemplateFile);
                    }
                    subSectionIssueTemplate = File.ReadAllText(subSectionIssueTemplateFile);
                }
                string tocSingleSectionIssueTemplateFile = null;
                if (!string.IsNullOrWhiteSpace(targetConfig.TocSingleSectionIssueTemplate))
                {
                    tocSingleSectionIssueTemplateFile = this.GetTemplatePath(targetConfig.TocSingleSectionIssueTemplate);
                    if (!File.Exists(tocSingleSectionIssueTemplateFile))
                    {
                        throw new FileNotFoundException("Template file '" + tocSingleSectionIssueTemplateFile + "' missing", tocSingleSectionIssueTemplateFile);
                    }
                    tocSingleSectionIssueTemplate = File.ReadAllText(tocSingleSectionIssueTemplateFile);
                }
                string tocSectionCaptionTemplateFile = null;
                if (!string.IsNullOrWhiteSpace(targetConfig.TocSectionCaptionTemplate))
                {
                    tocSectionCaptionTemplateFile = this.GetTemplatePath(targetConfig.TocSectionCaptionTemplate);
                    if (!File.Exists(tocSectionCaptionTemplateFile))
                    {
                        throw new FileNotFoundException("Template file '" + tocSectionCaptionTemplateFile + "' missing", tocSectionCaptionTemplateFile);
                    }
                    tocSectionCaptionTemplate = File.ReadAllText(tocSectionCaptionTemplateFile);
                }
                string tocSubSectionIssueTemplateFile = null;
                if (!string.IsNullOrWhiteSpace(targetConfig.TocSubSectionIssueTemplate))
                {
                    tocSubSectionIssueTemplateFile = this.GetTemplatePath(targetConfig.TocSubSectionIssueTemplate);
                    if (!File.Exists(tocSubSectionIssueTemplateFile))
                    {
                        throw new FileNotFoundException("Template file '" + tocSubSectionIssueTemplateFile + "' missing", tocSubSectionIssueTemplateFile);
                    }
                    tocSubSectionIssueTemplate = File.ReadAllText(tocSubSectionIssueTemplateFile);
                }
                // Collects every top-level .html file in the template folder except the seven role
                // templates, keyed by the file name without extension. Template.html, Header.html
                // and Footer.html are not excluded, so they appear under "Template", "Header" and
                // "Footer". Exclusion compares path strings exactly, including case. The folder is
                // reread for each report item, and Dictionary.Add throws on a repeated key.
                Dictionary<string, string> customTemplates = new Dictionary<string, string>();
                string[] templateFiles = Directory.GetFiles(this.GetTemplatePath(null), "*.html", SearchOption.TopDirectoryOnly);
                for (int i = 0; i < templateFiles.Length; i++)
                {
                    string templateFile = templateFiles[i];
                    if (!string.IsNullOrWhiteSpace(templateFile) && !templateFile.Equals(singleSectionIssueTemplateFile) && !templateFile.Equals(sectionTemplateFile) && !templateFile.Equals(sectionCaptionTemplateFile) && !templateFile.Equals(subSectionIssueTemplateFile) && !templateFile.Equals(tocSingleSectionIssueTemplateFile) && !templateFile.Equals(tocSectionCaptionTemplateFile) && !templateFile.Equals(tocSubSectionIssueTemplateFile))
                    {
                        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(templateFile);
                        if (!string.IsNullOrWhiteSpace(fileNameWithoutExtension))
                        {
                            customTemplates.Add(fileNameWithoutExtension, File.ReadAllText(templateFile));
                        }
                    }
                }
                ChapterDataCollection chapterDataCollection = new ChapterDataCollection();
                string currentChapter = string.Empty;
                // The first pass decides which chapters get section treatment by counting
                // consecutive issues with the same leading number. With identifiers "3.1", "3.2"
                // and "4.1" and no chapter titles, "3" is added under the Title of the "3.1"
                // issue. "4" has one issue and no title, so it is not added and its issue renders
                // with the single-section template.
                if (hasSubSections)
                {
                    string defaultChapterTitle = string.Empty;
                    string defaultChapterHeadline = string.Empty;
                    int issueCount = 0;
                    foreach (Issue issue in reportDataItem.Issues)
                    {
                        string chapterIdentifier = issue.ChapterIdentifier;
                        if (!string.IsNullOrWhiteSpace(issue.Chapter))
                        {
                            // This pass takes the part of ChapterIdentifier before the first '.',
                            // while the render pass below splits Chapter. Both must start with the
                            // same token for the Contains lookup there to match.
                            string[] identifierParts = chapterIdentifier.Split(new char[]
                            {
                                '.'
                            });
                            if (identifierParts.Length != 0)
                            {
                                string chapterNumber = identifierParts[0];
                                if (!currentChapter.Equals(chapterNumber))
                                {
                                    // The previous run becomes a chapter only if it had more than
                                    // one issue or a chapter title, preferring ChapterTitle over
                                    // the first issue's Title. On the first change issueCount is 0
                                    // and the headline is empty, so the empty starting chapter is
                                    // never added.
                                    if (issueCount > 1 || !string.IsNullOrWhiteSpace(defaultChapterHeadline))
                                    {
                                        if (string.IsNullOrWhiteSpace(defaultChapterHeadline))
                                        {
                                            chapterDataCollection.Add(new ChapterData(currentChapter, defaultChapterTitle));
                                        }
                                        else
                                        {
                                            chapterDataCollection.Add(new ChapterData(currentChapter, defaultChapterHeadline));
                                        }
                                    }
                                    currentChapter = chapterNumber;
                                    defaultChapterTitle = issue.Title;
                                    defaultChapterHeadline = issue.ChapterTitle;
                                    issueCount = 1;
                                }
                                else
                                {
                                    issueCount++;
                                }
                            }
                        }
                    }
                    // Flushes the last run with the same rule, because the loop only flushes when
                    // the chapter number changes.
                    if (issueCount > 1 || !string.IsNullOrWhiteSpace(defaultChapterHeadline))
                    {
                        if (string.IsNullOrWhiteSpace(defaultChapterHeadline))
                        {
                            chapterDataCollection.Add(new ChapterData(currentChapter, defaultChapterTitle));
                        }
                        else
                        {
                            chapterDataCollection.Add(new ChapterData(currentChapter, defaultChapterHeadline));
                        }
                    }
                }
                // targetHtml collects the body and tocHtml the table of contents.
                // sectionIssuesHtml buffers the current chapter's issues, and only when a section
                // template wraps them.
                string targetHtml = string.Empty;
                string sectionIssuesHtml = string.Empty;
                string tocHtml = string.Empty;
                currentChapter = string.Empty;
                foreach (Issue issue in reportDataItem.Issues)
                {
                    bool isNewChapter = false;
                    string chapter = string.Empty;
                    if (!string.IsNullOrWhiteSpace(issue.Chapter))
                    {
                        // Splitting on '.' and ' ' turns both "3.2 Power" and "3 Power" into "3".
                        // A blank Chapter gives "", which sends the issue down the single-section
                        // path.
                        string[] chapterParts = issue.Chapter.Split(new char[]
                        {
                            '.',
                            ' '
                        });
                        if (chapterParts.Length != 0)
                        {
                            chapter = chapterParts[0];
                        }
                    }
                    // Flushes the buffered section of the previous chapter before starting a new
                    // one. In inline-caption mode sectionIssuesHtml stays empty, so nothing is
                    // flushed.
                    if (!currentChapter.Equals(chapter))
                    {
                        isNewChapter = true;
                        if (!string.IsNullOrWhiteSpace(sectionIssuesHtml) && !string.IsNullOrWhiteSpace(currentChapter))
                        {
                            // Fills the section template's chapter placeholders, then puts the
                            // buffered issue HTML into {{SectionIssues}}. The indexer lookup
                            // succeeds because issues are buffered only for chapters that are in
                            // the collection.
                            targetHtml += this.SetProperty(this.InsertChapterProperties(sectionTemplate, chapterDataCollection[currentChapter]), "SectionIssues", sectionIssuesHtml);
                        }
                        sectionIssuesHtml = string.Empty;
                    }
                    currentChapter = chapter;
                    if (chapterDataCollection.Contains(chapter))
                    {
                        // Inline mode, without a section template: each chapter's caption goes
                        // straight into the body before its first issue, and every issue also gets
                        // a table-of-contents entry from the sub-section TOC template.
                        if (string.IsNullOrWhiteSpace(sectionTemplate))
                        {
                            if (isNewChapter)
                            {
                                ChapterData chapterData = chapterDataCollection[chapter];
                                tocHtml += this.InsertChapterProperties(tocSectionCaptionTemplate, chapterData);
                                targetHtml += this.InsertChapterProperties(sectionCaptionTemplate, chapterData);
                            }
                            tocHtml += this.InsertIssueProperties(targetConfig, tocSubSectionIssueTemplate, issue);
                            string issueTemplate = subSectionIssueTemplate;
                            // The issue's Template value picks a custom template by file name
                            // without extension. An unknown or blank value keeps the role
                            // template.
                            if (!string.IsNullOrWhiteSpace(issue.Template) && customTemplates.ContainsKey(issue.Template))
                            {
                                issueTemplate = customTemplates[issue.Template];
                            }
                            targetHtml += this.InsertIssueProperties(targetConfig, issueTemplate, issue);
                        }
                        else
                        {
                            // Section mode: the table of contents gets only the chapter caption,
                            // while the issues are buffered and wrapped when the chapter ends.
                            if (isNewChapter)
                            {
                                ChapterData chapterData = chapterDataCollection[chapter];
                                tocHtml += this.InsertChapterProperties(tocSectionCaptionTemplate, chapterData);
                            }
                            string issueTemplate = subSectionIssueTemplate;
                            if (!string.IsNullOrWhiteSpace(issue.Template) && customTemplates.ContainsKey(issue.Template))
                            {
                                issueTemplate = customTemplates[issue.Template];
                            }
                            sectionIssuesHtml += this.InsertIssueProperties(targetConfig, issueTemplate, issue);
                        }
                    }
                    else
                    {
                        // The chapter branches above append to tocHtml even without a TocTarget,
                        // but that text is only inserted when hasToc is true.
                        if (hasToc)
                        {
                            tocHtml += this.InsertIssueProperties(targetConfig, tocSingleSectionIssueTemplate, issue);
                        }
                        string issueTemplate = singleSectionIssueTemplate;
                        if (!string.IsNullOrWhiteSpace(issue.Template) && customTemplates.ContainsKey(issue.Template))
                        {
                            issueTemplate = customTemplates[issue.Template];
                        }
                        targetHtml += this.InsertIssueProperties(targetConfig, issueTemplate, issue);
                    }
                }
                // Wraps the last chapter's buffered issues, since the loop flushes only on a
                // chapter change.
                if (!string.IsNullOrWhiteSpace(sectionIssuesHtml) && !string.IsNullOrWhiteSpace(currentChapter))
                {
                    targetHtml += this.SetProperty(this.InsertChapterProperties(sectionTemplate, chapterDataCollection[currentChapter]), "SectionIssues", sectionIssuesHtml);
                }
                if (hasToc)
                {
                    // Generated HTML is inserted like any value, so it also passes through
                    // Translation.Translate under the target's name. Filling a placeholder
                    // consumes it, so a later report item with the same target name finds nothing
                    // left to replace.
                    htmlCode = this.SetProperty(htmlCode, targetConfig.TocTarget, tocHtml);
                }
                htmlCode = this.SetProperty(htmlCode, targetConfig.HtmlTarget, targetHtml);
            }
            // Encoding.Unicode writes UTF-16 little-endian with a byte-order mark.
            File.WriteAllText(htmlReportFile, htmlCode, Encoding.Unicode);
            return htmlReportFile;
        }

        public string InsertReportProperties(string htmlCode)
        {
            htmlCode = this.SetProperty(htmlCode, "ReportTitle", this.ReportTitle);

            var reportTitleWithLimitedLength = this.ReportTitle;
            // A null or blank title skips truncation and reaches SetProperty unchanged.
            if (!string.IsNullOrWhiteSpace(reportTitleWithLimitedLength) && reportTitleWithLimitedLength.Length > this.MaximumLengthForReportTitleWithLimitedLength)
            {
                reportTitleWithLimitedLength = reportTitleWithLimitedLength.Substring(0, this.MaximumLengthForReportTitleWithLimitedLength - 3) + "...";
            }

            htmlCode = this.SetProperty(htmlCode, "ReportTitleWithLimitedLength", reportTitleWithLimitedLength);
            htmlCode = this.SetProperty(htmlCode, "ReportSubtitle", this.ReportSubtitle);
            htmlCode = this.SetProperty(htmlCode, "ReportWatermark", this.ReportWatermark);
            htmlCode = this.SetProperty(htmlCode, "ReportAuthor", this.ReportAuthor);
            htmlCode = this.SetProperty(htmlCode, "ReportDate", this.ReportDate);
            htmlCode = this.SetProperty(htmlCode, "ReportTime", this.ReportTime);
            htmlCode = this.SetProperty(htmlCode, "HtmlReportTitle", this.HtmlTitle);
            htmlCode = this.SetProperty(htmlCode, "ProjectManager", this.ProjectManager);
            htmlCode = this.SetProperty(htmlCode, "SystemsEngineer", this.SystemsEngineer);
            htmlCode = this.SetProperty(htmlCode, "ProductManager", this.ProductManager);

            return htmlCode;
        }

        /// <summary>
        /// Built-in keys are filled first, then custom fields, then additional properties. Each
        /// replacement consumes its placeholder, so a custom field named like a built-in key (for
        /// example "Title") finds nothing left, and between the two custom lists the first matching
        /// key wins.
        /// </summary>
        public string InsertIssueProperties(TargetConfig targetConfig, string code, Issue issue)
        {
            code = this.SetProperty(code, "IssueUrl", issue.IssueUrl);
            // The QR placeholders are filled only when the target enables QR codes and the URL is
            // non-blank; otherwise they stay literally in the output. The second variant encodes
            // the URL followed by Environment.NewLine.
            if (targetConfig.CreateQRCodeForIssueUrl && !string.IsNullOrWhiteSpace(issue.IssueUrl))
            {
                code = this.SetProperty(code, "IssueUrlAsBase64PngImageQrCodeData", QRCodeUtility.GetQrCodeAsBase64PngImageData(issue.IssueUrl));
                code = this.SetProperty(code, "IssueUrlWithReturnAsBase64PngImageQrCodeData", QRCodeUtility.GetQrCodeAsBase64PngImageData(issue.IssueUrl + Environment.NewLine));
            }
            code = this.SetProperty(code, "Chapter", issue.Chapter);
            code = this.SetProperty(code, "ChapterIdentifier", issue.ChapterIdentifier);
            code = this.SetProperty(code, "ChapterTitle", issue.ChapterTitle);
            code = this.SetProperty(code, "Id", issue.Id.ToString());
            code = this.SetProperty(code, "ProjectName", issue.ProjectName);
            code = this.SetProperty(code, "ProjectCode", issue.ProjectCode);
            code = this.SetProperty(code, "Title", issue.Title);
            code = this.SetProperty(code, "Template", issue.Template);
            code = this.SetProperty(code, "ResourceNames", issue.ResourceNames);
            code = this.SetProperty(code, "Type", issue.Type);
            code = this.SetProperty(code, "TypeWithoutSpace", issue.TypeWithoutSpace);
            code = this.SetProperty(code, "Status", issue.Status);
            code = this.SetProperty(code, "StatusWithoutSpace", issue.StatusWithoutSpace);
            code = this.SetProperty(code, "Priority", issue.Priority);
            code = this.SetProperty(code, "PriorityWithoutSpace", issue.PriorityWithoutSpace);
            code = this.SetProperty(code, "AffectedVersion", issue.AffectedVersion);
            code = this.SetProperty(code, "TargetVersion", issue.TargetVersion);
            code = this.SetProperty(code, "Description", issue.Description);
            code = this.SetProperty(code, "Components", issue.Components);
            // The created timestamp is split into a day.month.year date and a 24-hour time with
            // seconds.
            code = this.SetProperty(code, "CreatedDate", issue.Created.ToString("dd.MM.yyyy"));
            code = this.SetProperty(code, "CreatedTime", issue.Created.ToString("HH:mm:ss"));
            code = this.SetProperty(code, "Creator", issue.Creator);
            code = this.SetProperty(code, "Reporter", issue.Reporter);
            // With CreateIssueLinks, the id and title are wrapped in anchors that point at
            // IssueUrl; otherwise plain values are used. Because these go through SetProperty,
            // {{TitleWithLink_WithoutHtmlTags}} yields the bare title.
            code = this.SetProperty(code, "IssueIdWithLink", this.CreateIssueLinks ? string.Format("<a href=\"{0}\">{1}</a>", issue.IssueUrl, issue.Id) : issue.Id.ToString());
            code = this.SetProperty(code, "TitleWithLink", this.CreateIssueLinks ? "<a href=\"" + issue.IssueUrl + "\">" + issue.Title + "</a>" : issue.Title);

            foreach (IssueCustomField customField in issue.CustomFields)
            {
                code = this.SetProperty(code, customField.Key, customField.Value);
            }
            foreach (IssueCustomField additionalProperty in issue.AdditionalProperties)
            {
                code = this.SetProperty(code, additionalProperty.Key, additionalProperty.Value);
            }

            return code;
        }

        /// <summary>
        /// Uses the same ChapterIdentifier and ChapterTitle keys as InsertIssueProperties, so
        /// caption and section templates share placeholder names with issue templates.
        /// </summary>
        public string InsertChapterProperties(string code, ChapterData data)
        {
            code = this.SetProperty(code, "ChapterIdentifier", data.Identifier);
            code = this.SetProperty(code, "ChapterTitle", data.Title);
            return code;
        }

        /// <summary>
        /// Translates once, keyed by the property name, then fills {{P}},
        /// {{P_WithoutAppearanceMarker}}, {{P_AppearanceMarker}} and {{P_WithoutHtmlTags}}. For
        /// "Open [r]" these become "Open [r]", "Open " and "r", and the last stays "Open [r]"
        /// because it holds no tags. A null replacement removes the placeholder, as string.Replace
        /// treats null as empty. Inserted text is scanned by later calls, so {{Name}} text inside a
        /// value can be filled too.
        /// </summary>
        public string SetProperty(string content, string property, string value)
        {
            string translatedValue = this.Translation.Translate(property, value);
            return content.Replace("{{" + property + "}}", translatedValue).Replace("{{" + property + "_WithoutAppearanceMarker}}", this.RemoveAppearanceMarker(translatedValue)).Replace("{{" + property + "_AppearanceMarker}}", this.GetAppearanceMarker(translatedValue)).Replace("{{" + property + "_WithoutHtmlTags}}", this.RemoveHtmlTags(translatedValue));
        }

        private string RemoveAppearanceMarker(string value)
        {
            if (value == null)
            {
                return null;
            }
            // Trims first, then strips one trailing marker made of a single lowercase letter in
            // brackets: "Done [g]" becomes "Done ", keeping the space before the marker. "[G]" and
            // "[ab]" are not markers and stay.
            return Regex.Replace(value.Trim(), "\\[[a-z]{1}\\]$", string.Empty);
        }

        private string GetAppearanceMarker(string value)
        {
            if (value == null)
            {
                return null;
            }
            // No Trim here, unlike the removal above: for "Done [g] " this returns null while the
            // removal still strips the marker.
            Match match = Regex.Match(value, "\\[[a-z]{1}\\]$");
            if (!match.Success)
            {
                return null;
            }
            return match.Value.Replace("[", "").Replace("]", "").Trim();
        }

        private string RemoveHtmlTags(string value)
        {
            if (value == null)
            {
                return null;
            }
            // The lazy pattern removes each tag separately, so "<b>Hi</b>" gives "Hi". '.' does
            // not match a newline, so a tag split across lines is left in place.
            return Regex.Replace(value, "<.*?>", string.Empty);
        }
    }
}
