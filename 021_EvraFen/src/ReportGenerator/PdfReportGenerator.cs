/*
 * Turns report configurations into PDF files. A configuration comes from a GRX file, from a list
 * of Gemini issue ids, or from report data that is already built. For each filter, issues are
 * fetched through the Gemini service or taken from an Excel sheet. They are then given chapter
 * numbers, role lists and an optional Graphviz process graph, rendered to HTML in a temporary
 * directory, converted to PDF by the WkHtmlToPdf wrapper, and moved to the output directory. One
 * lazily created GeminiService instance serves every step, and its issue-loaded event is passed on
 * through this class's own event. CheckDirectories runs before any rendering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using EvraFen.Data;
using EvraFen.Gemini;
using EvraFen.Utilities;
using EvraFen.VeltevikFile;
using EvraFen.ReportGenerator.Graphviz;

namespace EvraFen.ReportGenerator
{
    /// <summary>
    /// This class provides methods to generate PDF reports from issues stored in a Gemini database.
    /// </summary>
    public class PdfReportGenerator
    {
        #region Private Members

        /// <summary>
        /// Backing field for the service; it is assigned through the GeminiService property so that
        /// the event subscription is made.
        /// </summary>
        private GeminiService _geminiService;

        #region Private Properties

        /// <summary>
        /// Creates a GeminiService on first use when none was supplied, so callers never see a null
        /// service.
        /// </summary>
        private GeminiService GeminiService
        {
            get
            {
                if (_geminiService == null)
                {
                    // Assigns through the setter rather than the field, so the newly created
                    // service also gets the OnIssueLoaded subscription.
                    GeminiService = new GeminiService();
                }
                return _geminiService;
            }
            set
            {
                _geminiService = value;
                // A null value leaves the field empty, and the getter creates a service on the
                // next access.
                if (_geminiService != null)
                {
                    _geminiService.OnIssueLoaded += GeminiIssueLoaded;
                }
            }
        }

        #endregion

        #endregion

        #region Public Constant Values

        /// <summary>
        /// Contains the default name of the sub-directory, that contains the template directories or files.
        /// </summary>
        public const string DefaultTemplateDirectoryName = "Templates";

        /// <summary>
        /// Contains the default name of the sub-directory,  that contains the WkHtmlToPdf executable.
        /// </summary>
        public const string DefaultWkHtmlToPdfDirectoryName = "wkhtmltopdf";

        /// <summary>
        /// Contains the default name of the sub-directory containing the Graphviz executables.
        /// </summary>
        public const string DefaultGraphvizDirectoryName = "Graphviz";

        #endregion

        #region Public Static Properties

        /// <summary>
        /// Contains the full qualified name of the default template directory.
        /// </summary>
        public static string DefaultTemplateDirectory { get { return HtmlReportGenerator.DefaultTemplateDirectory; } }

        /// <summary>
        /// Contains the full qualified name of the directory of the WkHtmlToPdf executable.
        /// </summary>
        public static string DefaultWkHtmlToPdfDirectory { get { return HtmlReportGenerator.DefaultWkHtmlToPdfDirectory; } }

        /// <summary>
        /// Contains the full qualified name of the directory of the Graphviz executables.
        /// </summary>
        public static string DefaultGraphvizDirectory { get { return GraphvizCreator.DefaultGraphvizDirectory; } }

        #endregion

        #region Public Properties

        /// <summary>
        /// Contains the full qualified name of the directory that contains the template files.
        /// </summary>
        public string TemplateDirectory { get; set; }

        /// <summary>
        /// Contains the full qualified name of the directory that contains the WkHtmlToPdf executables.
        /// </summary>
        public string WkHtmlToPdfDirectory { get; set; }

        /// <summary>
        /// Contains the full qualified name of the directory that contains the Graphviz executables.
        /// </summary>
        public string GraphvizDirectory { get; set; }

        /// <summary>
        /// Contains the full qualified name of the directory for temporary files.
        /// </summary>
        public string TempDirectory { get; set; }

        /// <summary>
        /// Contains the name of the report author.
        /// </summary>
        public string ReportAuthor { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// This event is triggered for each loaded Gemini issue.
        /// </summary>
        public event GeminiIssueEventHandler OnGeminiIssueLoaded;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value that determines, if an existing PDF file will be overwritten by the 
        /// step 'Create PDF report from HTML file' or not.
        /// </summary>
        public bool OverwriteExistingPdfFile { get; set; }

        /// <summary>
        /// Gets or sets a value that determines, if the temporary HTML file, that was used for
        /// generating the PDF file, shall be deleted after it was create. If the property is
        /// set to FALSE, the temporary HTML file will be deleted. If a value of TRUE is used,
        /// the HTML file remains in the report output directory.
        /// </summary>
        public bool KeepHtml { get; set; }

        #endregion

        #region Construction

        /// <summary>
        /// Creates a new instance of PdfReportGenerator.
        /// </summary>
        public PdfReportGenerator()
            : this(null)
        {
        }

        /// <summary>
        /// Creates a new instance of PdfReportGenerator.
        /// </summary>
        public PdfReportGenerator(GeminiService geminiService)
        {
            // Directory defaults come from the static properties of HtmlReportGenerator and
            // GraphvizCreator, and callers may override them before generating a report.
            TemplateDirectory = DefaultTemplateDirectory;
            WkHtmlToPdfDirectory = DefaultWkHtmlToPdfDirectory;
            GraphvizDirectory = DefaultGraphvizDirectory;
            // The temporary folder sits under the system temp path, and CheckDirectories creates
            // it when it is missing.
            TempDirectory = Path.Combine(Path.GetTempPath(), "PdfReportGenerator");
            // The author defaults to the current Windows user name in upper case, and it is handed
            // to every HtmlReportGenerator this class creates.
            ReportAuthor = Environment.UserName.ToUpper();

            OverwriteExistingPdfFile = true;
            KeepHtml = false;

            // The parameterless constructor passes null here, which defers creation of the service
            // to the first access of the property.
            GeminiService = geminiService;
        }

        #endregion

        #region CreateReportFromGrxFile

        /// <summary>
        /// Resolves the GRX path, checks that the file exists, picks and creates the output
        /// directory, then loads the configuration and renders it. Returns the full path of the PDF
        /// that was written.
        /// </summary>
        public string CreateReportFromGrxFile(string grxFile, string outputDirectory = null, string outputFileName = null)
        {
            if (string.IsNullOrWhiteSpace(grxFile)) throw new ArgumentNullException("grxFile");

            var fileName = grxFile;
            var outDir = outputDirectory;

            // A relative name is made absolute against the current directory, because
            // LoadConfigFromFile rejects unrooted paths and companion CSV or Excel files are
            // looked up beside the GRX. For example, "reports\a.grx" with a current directory of
            // C:\work becomes C:\work\reports\a.grx.
            if (!Path.IsPathRooted(fileName))
            {
                fileName = Path.Combine(Environment.CurrentDirectory, fileName);
            }

            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(
                    "Can not find GRX file '" + fileName + "'. Please specify a valid GRX file.");
            }

            if (string.IsNullOrWhiteSpace(outDir))
            {
                // After the step above, fileName is always rooted, so the output directory
                // defaults to the folder that holds the GRX file.
                outDir = Path.IsPathRooted(fileName) ? Path.GetDirectoryName(fileName) : Environment.CurrentDirectory;
            }

            // Path.GetDirectoryName returns null for a root path such as "C:\", which leaves no
            // output directory to use.
            if (string.IsNullOrWhiteSpace(outDir))
            {
                throw new ArgumentException(
                    "Can not determine the output directory for the PDF report from GRX file '" + fileName + "'.");
            }

            // Directory.CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(outDir))
            {
                Directory.CreateDirectory(outDir);
            }

            return CreateReportFromReportConfig(LoadConfigFromFile(fileName), outDir, outputFileName);
        }

        #endregion

        #region CreateReportFromGeminiIssues

        /// <summary>
        /// Builds a report title from the first id and hands off to the overload that takes a
        /// title. issueIds must contain at least one id, because an empty list fails on issueIds[0]
        /// before anything else runs.
        /// </summary>
        public string CreateReportFromGeminiIssues(string template, List<int> issueIds, string outputDirectory, string fileName = null)
        {
            var issue = GeminiService.GetIssue(issueIds[0], false);
            if (issue == null)
            {
                throw new ArgumentException($"Can not load issue number {issueIds[0]}.");
            }

            var titleInfix = " ";
            // The extra title part is built only when both the template and the issue type are
            // "8D-Report". For example, 8D_Step "D3" and ProductGroup "Pumps" for issue 4711
            // titled "Leak" give "8D-Report 4711 D3 Pumps Leak".
            if (template.Equals("8D-Report") && issue.Type.Equals("8D-Report"))
            {
                var value = string.Empty;
                if (issue.CustomFields.Contains("8D_Step"))
                {
                    value = issue.CustomFields["8D_Step"];
                }
                if (!string.IsNullOrWhiteSpace(value))
                {
                    titleInfix += value.Trim() + " ";
                }

                value = string.Empty;
                if (issue.CustomFields.Contains("ProductGroup"))
                {
                    value = issue.CustomFields["ProductGroup"];
                }
                if (!string.IsNullOrWhiteSpace(value))
                {
                    titleInfix += value.Trim() + " ";
                }

                // Trimming and then re-padding leaves exactly one space on each side of the infix.
                // When both fields are blank the result is a single space, so the title reads
                // "8D-Report 4711 Leak".
                titleInfix = titleInfix.Trim();
                if (string.IsNullOrEmpty(titleInfix))
                {
                    titleInfix = " ";
                }
                else
                {
                    titleInfix = " " + titleInfix + " ";
                }
            }

            // Only the issue-title part goes through RemoveInvalidFileNameCharacters; the template
            // name and the id are inserted as they are.
            var title = $"{template} {issueIds[0]}{titleInfix}{issue.Title.RemoveInvalidFileNameCharacters()}";
            return CreateReportFromGeminiIssues(template, title, issueIds, outputDirectory, fileName);
        }

        /// <summary>
        /// Wraps the ids in a new configuration with a single list-mode filter aimed at the
        /// "Issues" target, then runs the full load-and-render pipeline.
        /// </summary>
        public string CreateReportFromGeminiIssues(string template, string title, List<int> issueIds, string outputDirectory, string fileName = null)
        {
            var reportConfig = new ReportConfig();
            reportConfig.Template = template;
            reportConfig.Title = title;

            var filter = new ReportFilter();
            filter.Mode = FilterMode.List;
            filter.HtmlTarget = "Issues";
            // Seeding the list with the first id avoids a leading comma. For example, ids 12, 15
            // and 20 give "12,15,20".
            filter.IssueList = issueIds[0].ToString();
            for (var i = 1; i < issueIds.Count; i++)
            {
                filter.IssueList = filter.IssueList + "," + issueIds[i];
            }

            reportConfig.Filter.Add(filter);
            return CreateReportFromReportConfig(reportConfig, outputDirectory, fileName);
        }

        #endregion

        #region CreateReportFromReportConfig

        /// <summary>
        /// Core pipeline: it loads issues for every filter, enriches them, and passes the collected
        /// data to CreateReport. CheckDirectories runs first, so a missing template or WkHtmlToPdf
        /// directory fails before any Gemini query.
        /// </summary>
        private string CreateReportFromReportConfig(ReportConfig reportConfig, string outputDirectory, string fileName = null)
        {
            CheckDirectories();
            // This generator is used here only to read the template configuration; CreateReport
            // builds a second one for rendering.
            var reportGenerator = new HtmlReportGenerator(reportConfig, TemplateDirectory, WkHtmlToPdfDirectory);
            reportGenerator.ReportAuthor = ReportAuthor;

            // load issues from Gemini database, create graphs and create HTML report file
            var reportDataCollection = new ReportDataCollection();
            foreach (var reportFilter in reportConfig.Filter)
            {
                List<Issue> issues;
                // Excel-mode filters already carry the issues that LoadConfigFromFile read from
                // the sheet, so no Gemini query is made for them.
                if (reportFilter.Mode == FilterMode.IssuesFromExcelFile)
                {
                    issues = reportFilter.IssuesFromExcelFile;
                }
                else
                {
                    issues = GeminiService.GetIssues(reportFilter.ToGeminiIssueFilter());
                }
                // Chapter numbers are set before the target-specific fields are built, so the
                // graph labels can use the chapter values.
                UpdateChapters(reportFilter, issues);

                // The target configuration named by the filter's HtmlTarget decides whether a role
                // list and a process graph are built for these issues.
                var targetConfig = reportGenerator.TemplateConfiguration.GetTargetConfig(reportFilter.HtmlTarget);
                CreateAdditionalCustomFields(targetConfig, issues);
                // Additional properties from every filter build up in one shared collection on the
                // report data.
                reportDataCollection.AdditionalProperties.AddRange(GetAdditionalProperties(targetConfig, issues));

                reportDataCollection.Add(new ReportData(reportFilter, issues));
            }

            // Runs after the issues of every filter have been loaded, passing all of the issue
            // lists together in one call.
            GeminiService.UpdateIssueLinks(reportDataCollection.Select(rd => rd.Issues).ToList());

            // and add additional properties to the issues
            var allIssues = reportDataCollection.SelectMany(data => data.Issues);
            // Every issue gets the additional properties of every filter. For example, a process
            // graph built for one filter is also available on the issues of another filter.
            foreach (var issue in allIssues)
            {
                issue.AdditionalProperties.AddRange(reportDataCollection.AdditionalProperties);
            }

            return CreateReport(reportConfig, reportDataCollection, outputDirectory, fileName);
        }

        #endregion

        #region CreateReport (mehrere Signaturen)

        /// <summary>
        /// Convenience overload that builds the configuration from the report data, with no
        /// explicit file name.
        /// </summary>
        public string CreateReport(string template, ReportDataCollection reportDataCollection, string outputDirectory)
        {
            return CreateReport(template, reportDataCollection, outputDirectory, null);
        }

        /// <summary>
        /// Takes the title from the first issue of the first ReportData and adds only that entry's
        /// filter to the configuration. The collection must hold at least one ReportData whose
        /// issue list is not empty.
        /// </summary>
        public string CreateReport(string template, ReportDataCollection reportDataCollection, string outputDirectory, string fileName)
        {
            var reportConfig = new ReportConfig();
            reportConfig.Template = template;
            var issue = reportDataCollection[0].Issues[0];
            reportConfig.Title = template + " " + issue.Title.RemoveInvalidFileNameCharacters();
            reportConfig.Filter.Add(reportDataCollection[0].Filter);
            return CreateReport(reportConfig, reportDataCollection, outputDirectory, fileName);
        }
        
        public string CreateReport(ReportConfig reportConfig, ReportDataCollection reportDataCollection, string outputDirectory)
        {
            return CreateReport(reportConfig, reportDataCollection, outputDirectory, null);
        }

        /// <summary>
        /// Renders the HTML into TempDirectory, converts it to a PDF beside it, and then moves the
        /// PDF into outputDirectory. Returns the final PDF path.
        /// </summary>
        public string CreateReport(ReportConfig reportConfig, ReportDataCollection reportDataCollection, string outputDirectory, string fileName)
        {
            CheckDirectories();
            var reportGenerator = new HtmlReportGenerator(reportConfig, TemplateDirectory, WkHtmlToPdfDirectory);
            reportGenerator.ReportAuthor = ReportAuthor;

            string htmlReport;

            // A given file name keeps only its base name, with ".html" appended. For example,
            // "Spec.pdf" produces Spec.html in the temp folder and later Spec.pdf.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                htmlReport = reportGenerator.CreateHtmlReport(reportDataCollection, TempDirectory);
            }
            else
            {
                htmlReport = reportGenerator.CreateHtmlReport(reportDataCollection, TempDirectory, Path.GetFileNameWithoutExtension(fileName) + ".html");
            }

            // The temporary PDF takes the HTML file's base name and is written to the same
            // temporary folder.
            var pdfReportTemp = Path.Combine(Path.GetDirectoryName(htmlReport), Path.GetFileNameWithoutExtension(htmlReport) + ".pdf");
            var htmlToPdfConverter = new HtmlToPdfConverter(reportGenerator.TemplateConfiguration);
            htmlToPdfConverter.WkHtmlToPdfDirectory = WkHtmlToPdfDirectory;

            // replace text properties
            htmlToPdfConverter.HeaderLeft = reportGenerator.InsertReportProperties(htmlToPdfConverter.HeaderLeft);
            htmlToPdfConverter.HeaderCenter = reportGenerator.InsertReportProperties(htmlToPdfConverter.HeaderCenter);
            htmlToPdfConverter.HeaderRight = reportGenerator.InsertReportProperties(htmlToPdfConverter.HeaderRight);

            htmlToPdfConverter.FooterLeft = reportGenerator.InsertReportProperties(htmlToPdfConverter.FooterLeft);
            htmlToPdfConverter.FooterCenter = reportGenerator.InsertReportProperties(htmlToPdfConverter.FooterCenter);
            htmlToPdfConverter.FooterRight = reportGenerator.InsertReportProperties(htmlToPdfConverter.FooterRight);

            htmlToPdfConverter.ConvertHtmlToPdf(htmlReport, pdfReportTemp);

            // With KeepHtml set to true, the HTML file stays in TempDirectory, not in
            // outputDirectory.
            if (!KeepHtml)
            {
                File.Delete(htmlReport);
            }

            if (!Directory.Exists(outputDirectory))
            {
                Directory.CreateDirectory(outputDirectory);
            }

            var pdfReport = Path.Combine(outputDirectory, Path.GetFileName(pdfReportTemp));

            // When OverwriteExistingPdfFile is false and the target already exists, File.Move
            // throws an IOException, and the PDF stays in the temporary folder.
            if (OverwriteExistingPdfFile && File.Exists(pdfReport))
            {
                File.Delete(pdfReport);
            }

            File.Move(pdfReportTemp, pdfReport);

            return pdfReport;
        }
        
        #endregion

        #region Change Chapter numbers
        /// <summary>
        /// Only AutoIncrementSingleChapterFromConfig changes the issues; other modes leave chapters
        /// untouched, except the multi-chapter mode, which throws. For example, section "3" and
        /// title "Functions" over three issues give "3.1 Functions", "3.2 Functions" and "3.3
        /// Functions", in the issues' list order.
        /// </summary>
        private static void UpdateChapters(ReportFilter reportFilter, List<Issue> issues)
        {
            switch (reportFilter.ChapterMode)
            {
                case ChapterMode.AutoIncrementSingleChapterFromConfig:
                    {
                        if (string.IsNullOrWhiteSpace(reportFilter.ChapterSection))
                        {
                            throw new ArgumentNullException("ChapterSection not specified in GRX file");
                        }
                        if (string.IsNullOrWhiteSpace(reportFilter.ChapterTitel))
                        {
                            throw new ArgumentNullException("ChapterTitel not specified in GRX file");
                        }

                        var chapterId = 1;
                        foreach (var issue in issues)
                        {
                            issue.Chapter = string.Format("{0}.{1} {2}", reportFilter.ChapterSection, chapterId, reportFilter.ChapterTitel);
                            chapterId++;
                        }
                    }
                    break;
                case ChapterMode.AutoIncrementMultiChapterFromIssue:
                    throw new NotSupportedException();
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// When the target asks for a role list, each issue's "RoleIssues" field is parsed into
        /// ids. Each referenced issue is loaded, the list is sorted by title, and it is stored as
        /// HTML in the custom field "_RoleIssuesList".
        /// </summary>
        private void CreateAdditionalCustomFields(TargetConfig targetConfig, List<Issue> issues)
        {
            if (targetConfig.CreateRoleList)
            {
                foreach (var issue in issues)
                {
                    var value = issue.CustomFields["RoleIssues"];
                    List<Issue> roleIssues = null;
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // Ids of zero or below, and issues that cannot be loaded, are dropped
                        // silently before sorting.
                        roleIssues = GeminiService
                            .GetIssueNumbersFromList(value)
                            .Where(roleIssueId => roleIssueId > 0)
                            .Select(roleIssueId => GeminiService.GetIssue(roleIssueId, true))
                            .Where(roleIssue => roleIssue != null)
                            .OrderBy(roleIssue => roleIssue.Title)
                            .ToList();
                    }
                    // Issues without any role issues still get the field with an empty string, so
                    // templates always find "_RoleIssuesList" when CreateRoleList is set.
                    var list = string.Empty;
                    if (roleIssues != null && roleIssues.Count > 0)
                    {
                        list = "<ul>" + Environment.NewLine;
                        foreach (var roleIssue in roleIssues)
                        {
                            // The link target is the bare issue id, and it is also the link text.
                            list += string.Format("<li>{0} (<a href=\"{1}\">{2}</a>)</li>", roleIssue.Title, roleIssue.Id,
                                                  roleIssue.Id) + Environment.NewLine;
                        }
                        list += "</ul>" + Environment.NewLine;
                    }
                    issue.CustomFields.Add(new IssueCustomField("_RoleIssuesList", list));
                }
            }
        }

        /// <summary>
        /// Builds the process overview graph when the target asks for one. It returns the image
        /// HTML as a single property, or an empty collection when no graph is configured.
        /// </summary>
        private IssueCustomFieldCollection GetAdditionalProperties(TargetConfig targetConfig, List<Issue> issues)
        {
            var additionalProperties = new IssueCustomFieldCollection();

            if (targetConfig.CreateProcessGraph)
            {
                var graphvizCreator = new GraphvizCreator(GraphvizDirectory);
                var graphData = new GraphData();

                // First pass: only issues with a non-blank "ProcessStepType" become nodes,
                // labelled with the chapter identifier and the title. Each node starts as a filled
                // blue box of 0.75 by 0.35.
                foreach (var issue in issues)
                {
                    var processStepType = issue.CustomFields["ProcessStepType"];
                    if (!string.IsNullOrWhiteSpace(processStepType))
                    {
                        var graphNode = new GraphNode(issue.Id.ToString(),
                                                      issue.ChapterIdentifier + " " + issue.Title);
                        graphNode.Shape = ShapeType.Box;
                        graphNode.Style = StyleType.Filled;
                        graphNode.Color = ColorType.Blue;
                        graphNode.FontColor = ColorType.White;
                        graphNode.FontName = FontType.Arial;
                        graphNode.Width = 0.75;
                        graphNode.Height = 0.35;
                        graphNode.FontSize = 11;
                        // Start and end steps become gray ellipses with black text, normal steps
                        // become boxes 4.0 wide, and decision steps become diamonds. Any other
                        // value keeps the default blue box.
                        switch (processStepType)
                        {
                            case "Start":
                                graphNode.Shape = ShapeType.Ellipse;
                                graphNode.Color = ColorType.Gray90;
                                graphNode.FontColor = ColorType.Black;
                                break;
                            case "Ende":
                                graphNode.Shape = ShapeType.Ellipse;
                                graphNode.Color = ColorType.Gray90;
                                graphNode.FontColor = ColorType.Black;
                                break;
                            case "Normal":
                                graphNode.Shape = ShapeType.Box;
                                graphNode.Width = 4.0;
                                break;
                            case "Entscheidung":
                                graphNode.Shape = ShapeType.Diamond;
                                break;
                        }
                        graphData.Nodes.Add(graphNode);
                    }
                }

                // Second pass: edges come from the "NextIssues" field of every issue. They are
                // added even when the issue or its target produced no node in the first pass.
                foreach (var issue in issues)
                {
                    var nextIssues = issue.CustomFields["NextIssues"];
                    if (!string.IsNullOrWhiteSpace(nextIssues))
                    {
                        var nextIssueIds = GeminiService.GetIssueNumbersFromList(nextIssues);
                        foreach (var nextIssueId in nextIssueIds)
                        {
                            if (nextIssueId > 0)
                            {
                                var graphConnection = new GraphConnection(issue.Id.ToString(), nextIssueId.ToString());
                                graphData.Connections.Add(graphConnection);
                            }
                        }
                    }
                }

                // The graph is rendered to SVG and embedded as HTML image code. The maximum height
                // and width from the target configuration are cast to int, which drops any
                // fractional part.
                var svgImage = graphvizCreator.CreateGraph(graphData);
                additionalProperties.Add(new IssueCustomField("ProcessOverviewImage",
                                         svgImage.GetImageHtmlCodeDefinedSize("Process overview image",
                                                                              (int) targetConfig.ProcessGraphMaxHeight,
                                                                              (int) targetConfig.ProcessGraphMaxWidth)));
            }

            return additionalProperties;
        }

        #endregion

        #region Create and Update of Report Configurations / File.grx
        /// <summary>
        /// Builds a "Pflichtenheft" configuration with one filter derived from the given workspace
        /// number. Nothing is saved to disk.
        /// </summary>
        public ReportConfig CreateConfiguration(int workspaceNumber)
        {
            var reportConfig = new ReportConfig
                {
                    Template = "Pflichtenheft",
                    Filter =
                        {
                            new ReportFilter(GeminiService
                                                 .CreateIssueFilterFromWorkspace(workspaceNumber))
                        }
                };
            return reportConfig;
        }

        public void UpdateConfiguration(string file)
        {
            if (!File.Exists(file))
            {
                throw new ArgumentException("File '" + file + "' does not exist.", "file");
            }
            var backUpFile = file + ".bak";
            if (File.Exists(backUpFile))
            {
                File.Delete(backUpFile);
            }
            File.Copy(file, backUpFile);

            // Loading goes through ReportConfig.UpdateLoadedInstance, which sets the first filter
            // of a "Pflichtenheft" configuration to target "Issues" before the file is saved
            // again.
            var reportConfig = ReportConfig.Load(file);

            File.Delete(file);
            reportConfig.Save(file);
        }

        /// <summary>
        /// Loads a GRX file and prepares each filter: it applies the configuration-wide defaults
        /// and reads any CSV or Excel input. The path must be rooted, because companion files are
        /// resolved against its folder.
        /// </summary>
        private ReportConfig LoadConfigFromFile(string grxFile)
        {
            if (!Path.IsPathRooted(grxFile))
            {
                throw new ArgumentException("File name not full qualified (rooted). Specify a full qualified (rooted) file name.", "grxFile");
            }

            var reportConfig = ReportConfig.Load(grxFile);
            foreach (var filter in reportConfig.Filter)
            {
                // Each filter first takes the configuration-level defaults, before its
                // mode-specific data is read.
                filter.ApplyDefaultProperties(reportConfig);
                switch (filter.Mode)
                {
                    case FilterMode.Csv:
                        var csvFileName = GetFileName(filter.FileName, grxFile, "csv");
                        // When the companion file does not exist, the filter's content is left
                        // unset and no error is raised here.
                        if (File.Exists(csvFileName))
                        {
                            filter.CsvContent = File.ReadAllLines(csvFileName);
                        }
                        break;
                    case FilterMode.IssuesFromExcelFile:
                        var excelFileName = GetFileName(filter.FileName, grxFile, "xlsx");
                        if (File.Exists(excelFileName))
                        {
                            filter.IssuesFromExcelFile = LoadIssuesFromExcelFile(excelFileName);
                        }
                        break;
                }
            }
            // The report timestamp is set to the moment of loading, replacing the value from
            // deserialization.
            reportConfig.ReportDateTime = DateTime.Now;

            return reportConfig;
        }

        /// <summary>
        /// Resolves a companion file beside the GRX file. For C:\r\spec.grx with no name and
        /// extension "csv", the result is C:\r\spec.csv. A relative name "data\x.csv" gives
        /// C:\r\data\x.csv, and a rooted name is used as it is.
        /// </summary>
        private static string GetFileName(string fileName, string grxFile, string defaultExtension)
        {
            string myFileName;
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    myFileName = Path.Combine(Path.GetDirectoryName(grxFile),
                                               Path.GetFileNameWithoutExtension(grxFile) +
                                               "." + defaultExtension);
                }
                else
                {
                    myFileName = Path.IsPathRooted(fileName) ? fileName : Path.Combine(Path.GetDirectoryName(grxFile), fileName);
                }
            return myFileName;
        }

        /// <summary>
        /// Row 0 is read as the header. Each later row becomes an Issue, with "Template" and
        /// "Title" columns mapped to properties and every other named column stored as a custom
        /// field under its trimmed header text.
        /// </summary>
        private List<Issue> LoadIssuesFromExcelFile(string fileName)
        {
            var issues = new List<Issue>();
            var matrix = ExcelFile.LoadFromFile(fileName, null);
            // Fewer than two rows means there is no data row, which is treated as an error.
            if (matrix.Count < 2)
            {
                throw new ArgumentException("Error in Excel file '" + fileName + "'. Header with at least one row with issue data expected.");
            }

            var header = matrix[0];
            for (var rowIndex = 1; rowIndex < matrix.Count; rowIndex++)
            {
                var row = matrix[rowIndex];
                var nonEmpty = false;
                var issue = new Issue();
                
                // Cells past the last header column are ignored. Columns beyond the end of a short
                // row are skipped, and columns with a blank header are skipped too.
                for (var colIndex = 0; colIndex < header.Count; colIndex++)
                {
                    if (row.Count > colIndex)
                    {
                        var colName = header[colIndex].StringValue;
                        if (!string.IsNullOrWhiteSpace(colName))
                        {
                            colName = colName.Trim();
                            // The value is trimmed and may be null, and it is stored as it is.
                            var val = row[colIndex].StringValue?.Trim();
                            switch (colName)
                            {
                                case "Template":
                                    issue.Template = val;
                                    break;
                                case "Title":
                                    issue.Title = val;
                                    break;
                                default:
                                    issue.CustomFields.Add(new IssueCustomField(colName, val));
                                    break;
                            }
                            // A row counts as non-empty once it has a cell under any named header
                            // column, even when that cell is blank. Only rows too short to reach a
                            // named column are dropped.
                            nonEmpty = true;
                        }
                    }
                }
                if (nonEmpty)
                {
                    issues.Add(issue);
                }
            }
            return issues;
        }
        #endregion

        /// <summary>
        /// Throws when the template or WkHtmlToPdf directory is missing, and creates the temporary
        /// directory when needed. Graphviz is checked only when GraphvizDirectory is set to a
        /// non-blank value.
        /// </summary>
        protected void CheckDirectories()
        {
            if (!Directory.Exists(TemplateDirectory))
            {
                throw new DirectoryNotFoundException("Can not open directory '" + TemplateDirectory + "' or directory does not exist.");
            }
            if (!Directory.Exists(WkHtmlToPdfDirectory))
            {
                throw new DirectoryNotFoundException("Can not open directory '" + WkHtmlToPdfDirectory + "' or directory does not exist.");
            }
            if (!string.IsNullOrWhiteSpace(GraphvizDirectory) && !Directory.Exists(GraphvizDirectory))
            {
                throw new DirectoryNotFoundException("Can not open directory '" + GraphvizDirectory + "' or directory does not exist. If you don't need Graphviz for your PDF generation, set property 'GraphvizDirectory' to null.");
            }
            if (!Directory.Exists(TempDirectory))
            {
                Directory.CreateDirectory(TempDirectory);
            }
        }

        /// <summary>
        /// Handler subscribed to the service's OnIssueLoaded event; it passes each loaded issue on
        /// to this class's subscribers, if there are any.
        /// </summary>
        private void GeminiIssueLoaded(Issue issue)
        {
            if (OnGeminiIssueLoaded != null)
            {
                OnGeminiIssueLoaded(issue);
            }
        }

        /// <summary>
        /// Lists the four configured directories, which helps diagnose a DirectoryNotFoundException
        /// thrown by CheckDirectories.
        /// </summary>
        public override string ToString()
        {
            return "TemplateDirectory = " + TemplateDirectory + " | WkHtmlToPdfDirectory = " + WkHtmlToPdfDirectory + " | GraphvizDirectory = " + GraphvizDirectory + " | TempDirectory = " + TempDirectory;
        }
    }
}
