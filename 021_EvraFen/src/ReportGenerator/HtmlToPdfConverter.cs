/*
 * Runs the wkhtmltopdf executable to turn an HTML file into a PDF, building its command line from
 * page, margin, header, footer, zoom and image settings. The constructor copies layout values from
 * a TemplateConfig and sets defaults, and callers may change any property before calling
 * ConvertHtmlToPdf. Each conversion also writes a createPdf.cmd holding the same command and a
 * report.html copy beside the input. Success is judged by whether the output PDF exists; otherwise
 * PdfConvertException, or its timeout subclass, is thrown.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace EvraFen.ReportGenerator
{
    public class HtmlToPdfConverter
    {
        public const string DefaultWkHtmlToPdfDirectoryName = "wkhtmltopdf";

        private const int DefaultDpi = 96;

        public static string DefaultWkHtmlToPdfDirectory
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), DefaultWkHtmlToPdfDirectoryName);
            }
        }

        /// <summary>
        /// Milliseconds passed to WaitForExit; the constructor sets 300000, which is five minutes.
        /// </summary>
        public int Timeout { get; set; }

        public string WkHtmlToPdfDirectory { get; set; }

        /// <summary>
        /// Checked before each conversion; a missing file throws PdfConvertException before any
        /// file is written or deleted.
        /// </summary>
        public string WkHtmlToPdfExecutable
        {
            get
            {
                return Path.Combine(this.WkHtmlToPdfDirectory, "wkhtmltopdf.exe");
            }
        }

        public bool SmartShrinking { get; set; }

        public string PageSize { get; set; }

        public string Orientation { get; set; }

        public string PageHeight { get; set; }

        public string PageWidth { get; set; }

        public string MarginTop { get; set; }

        public string MarginBottom { get; set; }

        public string MarginRight { get; set; }

        public string MarginLeft { get; set; }

        public int HeaderFontSize { get; set; }

        public int HeaderSpacing { get; set; }

        public string HeaderLeft { get; set; }

        public string HeaderCenter { get; set; }

        public string HeaderRight { get; set; }

        public int FooterFontSize { get; set; }

        public int FooterSpacing { get; set; }

        public string FooterLeft { get; set; }

        public string FooterCenter { get; set; }
        
        public string FooterRight { get; set; }

        public double Zoom { get; set; }

        public int ImageDpi { get; set; }

        public int ImageQuality { get; set; }

        /// <summary>
        /// A fresh TemplateConfig supplies every page, margin, header and footer value.
        /// </summary>
        public HtmlToPdfConverter()
            : this(new TemplateConfig())
        {
        }

        public HtmlToPdfConverter(TemplateConfig config)
        {
            this.WkHtmlToPdfDirectory = HtmlToPdfConverter.DefaultWkHtmlToPdfDirectory;
            this.Timeout = 300000;
            this.SmartShrinking = false;
            this.PageSize = config.PageSize;
            this.Orientation = config.Orientation;
            this.PageHeight = config.PageHeight;
            this.PageWidth = config.PageWidth;
            this.MarginTop = config.MarginTop;
            this.MarginBottom = config.MarginBottom;
            this.MarginRight = config.MarginRight;
            this.MarginLeft = config.MarginLeft;
            this.HeaderFontSize = config.HeaderFontSize;
            this.HeaderSpacing = config.HeaderSpacing;
            this.HeaderLeft = config.HeaderLeft;
            this.HeaderCenter = config.HeaderCenter;
            this.HeaderRight = config.HeaderRight;
            this.FooterFontSize = config.FooterFontSize;
            this.FooterSpacing = config.FooterSpacing;
            this.FooterLeft = config.FooterLeft;
            this.FooterCenter = config.FooterCenter;
            this.FooterRight = config.FooterRight;
            // 1.0 is the fallback: if creating the desktop Graphics throws, the exception is
            // swallowed and the zoom stays 1.0.
            this.Zoom = 1.0;
            try
            {
                Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);
                // Uses the larger of the horizontal and vertical screen DPI divided by 96: at 144
                // DPI the zoom is 1.5, and at 96 DPI it is 1.0.
                this.Zoom = ((graphics.DpiX > graphics.DpiY) ? (graphics.DpiX / 96.0) : (graphics.DpiY / 96.0));
            }
            catch
            {
            }
            this.ImageDpi = 600;
            this.ImageQuality = 100;
        }

        public void ConvertHtmlToPdf(string htmlFile, string outputPdfFile)
        {
            // Null header and footer files make the text header and footer settings apply instead.
            this.ConvertHtmlToPdf(htmlFile, null, null, outputPdfFile);
        }

        public void ConvertHtmlToPdf(string htmlFile, string headerFile, string footerFile, string outputPdfFile)
        {
            if (!File.Exists(this.WkHtmlToPdfExecutable))
            {
                throw new PdfConvertException("File '" + WkHtmlToPdfExecutable + "' not found. Check if wkhtmltopdf application is installed.");
            }

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("--print-media-type ");
            if (this.SmartShrinking)
            {
                stringBuilder.Append("--enable-smart-shrinking ");
            }
            else
            {
                stringBuilder.Append("--disable-smart-shrinking ");
            }
            // Invariant culture keeps '.' as the decimal separator; 1.333333 prints as "1.33333"
            // and 1.0 as "1".
            stringBuilder.AppendFormat("--zoom {0} ", this.Zoom.ToString("0.#####", CultureInfo.InvariantCulture));
            stringBuilder.AppendFormat("--image-dpi {0} ", this.ImageDpi);
            stringBuilder.AppendFormat("--image-quality {0} ", this.ImageQuality);
            // Text settings are passed only when non-blank, so wkhtmltopdf's own defaults apply
            // otherwise. Every value goes through QuoteArgument.
            if (!string.IsNullOrWhiteSpace(this.PageSize))
            {
                stringBuilder.AppendFormat("--page-size {0} ", QuoteArgument(this.PageSize));
            }
            if (!string.IsNullOrWhiteSpace(this.Orientation))
            {
                stringBuilder.AppendFormat("--orientation {0} ", QuoteArgument(this.Orientation));
            }
            if (!string.IsNullOrWhiteSpace(this.PageHeight))
            {
                stringBuilder.AppendFormat("--page-height {0} ", QuoteArgument(this.PageHeight));
            }
            if (!string.IsNullOrWhiteSpace(this.PageWidth))
            {
                stringBuilder.AppendFormat("--page-width {0} ", QuoteArgument(this.PageWidth));
            }
            if (!string.IsNullOrWhiteSpace(this.MarginTop))
            {
                stringBuilder.AppendFormat("--margin-top {0} ", QuoteArgument(this.MarginTop));
            }
            if (!string.IsNullOrWhiteSpace(this.MarginBottom))
            {
                stringBuilder.AppendFormat("--margin-bottom {0} ", QuoteArgument(this.MarginBottom));
            }
            if (!string.IsNullOrWhiteSpace(this.MarginLeft))
            {
                stringBuilder.AppendFormat("--margin-left {0} ", QuoteArgument(this.MarginLeft));
            }
            if (!string.IsNullOrWhiteSpace(this.MarginRight))
            {
                stringBuilder.AppendFormat("--margin-right {0} ", QuoteArgument(this.MarginRight));
            }
            // A header HTML file replaces the header font size and the left, center and right
            // texts. The spacing option is always passed; the footer below follows the same
            // pattern.
            if (!string.IsNullOrEmpty(headerFile))
            {
                stringBuilder.AppendFormat("--header-html {0} ", QuoteArgument(headerFile));
            }
            else
            {
                stringBuilder.AppendFormat("--header-font-size {0} ", this.HeaderFontSize);
                if (!string.IsNullOrWhiteSpace(this.HeaderLeft))
                {
                    stringBuilder.AppendFormat("--header-left {0} ", QuoteArgument(this.HeaderLeft));
                }
                if (!string.IsNullOrWhiteSpace(this.HeaderCenter))
                {
                    stringBuilder.AppendFormat("--header-center {0} ", QuoteArgument(this.HeaderCenter));
                }
                if (!string.IsNullOrWhiteSpace(this.HeaderRight))
                {
                    stringBuilder.AppendFormat("--header-right {0} ", QuoteArgument(this.HeaderRight));
                }
            }
            stringBuilder.AppendFormat("--header-spacing {0} ", this.HeaderSpacing);
            if (!string.IsNullOrEmpty(footerFile))
            {
                stringBuilder.AppendFormat("--footer-html {0} ", QuoteArgument(footerFile));
            }
            else
            {
                stringBuilder.AppendFormat("--footer-font-size {0} ", this.FooterFontSize);
                if (!string.IsNullOrWhiteSpace(this.FooterLeft))
                {
                    stringBuilder.AppendFormat("--footer-left {0} ", QuoteArgument(this.FooterLeft));
                }
                if (!string.IsNullOrWhiteSpace(this.FooterCenter))
                {
                    stringBuilder.AppendFormat("--footer-center {0} ", QuoteArgument(this.FooterCenter));
                }
                if (!string.IsNullOrWhiteSpace(this.FooterRight))
                {
                    stringBuilder.AppendFormat("--footer-right {0} ", QuoteArgument(this.FooterRight));
                }
            }
            stringBuilder.AppendFormat("--footer-spacing {0} ", this.FooterSpacing);
            // The input and output paths come last as positional arguments.
            stringBuilder.AppendFormat("{0} {1}", QuoteArgument(htmlFile), QuoteArgument(outputPdfFile));
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.CreateNoWindow = true;
            processStartInfo.FileName = WkHtmlToPdfExecutable;
            processStartInfo.Arguments = stringBuilder.ToString();
            processStartInfo.UseShellExecute = false;
            processStartInfo.RedirectStandardOutput = false;
            processStartInfo.RedirectStandardError = false;

            // Both helper files sit in the HTML file's directory and are replaced on every call.
            string pdfProcessLogBatchFile = Path.Combine(Path.GetDirectoryName(htmlFile), "createPdf.cmd");

            string localHtmlFile = Path.Combine(Path.GetDirectoryName(htmlFile), "report.html");
            
            if (File.Exists(pdfProcessLogBatchFile)) 
            {
                File.Delete(pdfProcessLogBatchFile);
            }
            // The case-insensitive full-path comparison stops a conversion of report.html itself
            // from deleting or copying over its own input.
            bool isSameFile = string.Equals(Path.GetFullPath(htmlFile), Path.GetFullPath(localHtmlFile), StringComparison.OrdinalIgnoreCase);
            if (!isSameFile && File.Exists(localHtmlFile))
            {
                File.Delete(localHtmlFile);
            }

            if (!isSameFile)
            {
                File.Copy(htmlFile, localHtmlFile);
            }

            // Literal "\r\n" escapes keep the command on one line, and the input stem is swapped
            // for the copy's. For "out\My Report.html", every "out\My Report" becomes
            // "out\report", so the written command reads "out\report.html" and also writes
            // "out\report.pdf" if the PDF shares that stem. The process below runs the executable
            // directly; the cmd file is only written.
            File.WriteAllText(pdfProcessLogBatchFile, "\"" + processStartInfo.FileName + "\" " + processStartInfo.Arguments.Replace("\r\n", "\\r\\n").Replace(htmlFile.Replace(".html", string.Empty), localHtmlFile.Replace(".html", string.Empty)) + Environment.NewLine + "pause");

            using (Process process = new Process())
            {
                process.StartInfo = processStartInfo;
                process.Start();
                // A false return means the timeout elapsed, and the timeout exception is thrown.
                if (!process.WaitForExit(this.Timeout))
                {
                    throw new PdfConvertTimeoutException();
                }
                // An existing PDF counts as success even with a non-zero exit code. Standard error
                // is not redirected, so the failure text is always the exit-code message.
                if (!File.Exists(outputPdfFile))
                {
                    if (process.ExitCode != 0)
                    {
                        string text = processStartInfo.RedirectStandardError ? process.StandardError.ReadToEnd() : string.Format("Process exited with code {0}.", process.ExitCode);
                        throw new PdfConvertException("Html to PDF conversion of '" + htmlFile + "' failed. Wkhtmltopdf output: \r\n" + text);
                    }
                    throw new PdfConvertException("Html to PDF conversion of '" + htmlFile + "' failed. Reason: Output file '" + outputPdfFile + "' not found.");
                }
            }
        }

        /// <summary>
        /// Quotes one argument by Windows command-line rules. Backslashes before a quote are
        /// doubled plus one to escape it, trailing backslashes are doubled so the closing quote
        /// stays active, and other backslashes pass through. So a"b becomes "a\"b", x\ becomes
        /// "x\\", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
            {
                return "\"\"";
            }
            StringBuilder quoted = new StringBuilder("\"");
            int backslashCount = 0;
            foreach (char character in value)
            {
                if (character == '\\')
                {
                    backslashCount++;
                }
                else if (character == '"')
                {
                    quoted.Append('\\', backslashCount * 2 + 1);
                    quoted.Append('"');
                    backslashCount = 0;
                }
                else
                {
                    quoted.Append('\\', backslashCount);
                    quoted.Append(character);
                    backslashCount = 0;
                }
            }
            quoted.Append('\\', backslashCount * 2);
            quoted.Append('"');
            return quoted.ToString();
        }
    }
}
