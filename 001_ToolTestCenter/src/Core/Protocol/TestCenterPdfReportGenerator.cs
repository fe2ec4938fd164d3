using EvraFen.ReportGenerator;
using System;
using System.IO;

namespace Tool.TestCenter.Core.Protocol
{
	public class TestCenterPdfReportGenerator : PdfReportGenerator
	{
		public TestCenterPdfReportGenerator()
		{
			//Environment.CurrentDirectory is working directory when debugging in visual studio (as host, the WPF project)
			TemplateDirectory = Path.Combine(Environment.CurrentDirectory, "Templates");

			WkHtmlToPdfDirectory = Path.Combine(Environment.CurrentDirectory, "wkhtmltopdf");

			// Null leaves Graphviz rendering unconfigured.
			GraphvizDirectory = null;
		}
	}
}
