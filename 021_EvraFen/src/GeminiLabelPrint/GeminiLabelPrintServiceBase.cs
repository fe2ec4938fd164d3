/*
 * Prepares label print jobs for Gemini issues as XML files. GeminiLabelPrintServiceBase is used in
 * order: Init loads printer configs from a remote and a local folder and template names from the
 * template folder. LoadAndCheckData then fetches the issue by IssueId and shortens its title to
 * the template's limit. With CurrentPrinter and Template set, CreateLabelStarOfficeXmlFile writes
 * the job to the temp folder and moves it into the printer's watched folder. LabelStarOfficeData
 * and LabelStarOfficeField describe the job XML, while PrinterConfig and TemplateConfig are read
 * from XML configuration files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using EvraFen.Data;
using EvraFen.Utilities;
using EvraFen.Xml;
using EvraFen.Gemini;


namespace EvraFen.GeminiLabelPrint
{
	public abstract class GeminiLabelPrintServiceBase
	{
		private readonly GeminiService _geminiService = null;
		#region Public Properties
		/// <summary>
		/// Remote printer configs and templates default to subfolders next to the executing
		/// assembly. Local printer configs default to a folder under the machine-wide application
		/// data folder, and the temp folder to one under the user's temp path. The constructor
		/// copies these defaults into the settable paths.
		/// </summary>
		public string DefaultRemotePrinterConfigPath { get { return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Printers"); } }
		public string DefaultLocalPrinterConfigPath { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZENLELIO", "GeminiLabelPrint", "Printers"); } }
		public string DefaultTemplateConfigPath { get { return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Templates"); } }
		public string DefaultTempDirectory { get { return Path.Combine(Path.GetTempPath(), "GeminiLabelPrint"); } }

		public string RemotePrinterConfigPath { get; set; }
		public string LocalPrinterConfigPath { get; set; }
		public string TemplateConfigPath { get; set; }
		public string TempDirectory { get; set; }

		public Issue CurrentIssue { get; private set; }
		public string Template { get; set; }
		public string Title { get; set; }
		public int IssueId { get; set; }
		public int Copies { get; set; }
		
		public List<PrinterConfig> AvailablePrinters { get; private set; }
		public List<string> AvailableTemplates { get; private set; }
		public PrinterConfig CurrentPrinter { get; set; }

		#endregion

		protected GeminiLabelPrintServiceBase()
			: this(new GeminiService())
		{}

		protected GeminiLabelPrintServiceBase(GeminiService geminiService)
		{
			RemotePrinterConfigPath = DefaultRemotePrinterConfigPath;
			LocalPrinterConfigPath = DefaultLocalPrinterConfigPath;
			TemplateConfigPath = DefaultTemplateConfigPath;
			TempDirectory = DefaultTempDirectory;
			Copies = 1;

			_geminiService = geminiService;
		}

		public void Init()
		{
			try
			{
				// A failure to create the local folder is swallowed, so Init can go on with remote
				// printers alone. A missing temp folder is created afterwards, and an error there
				// is not caught.
				if (!Directory.Exists(LocalPrinterConfigPath))
					Directory.CreateDirectory(LocalPrinterConfigPath);
			}
			catch (Exception)
			{
				// cannot create local printer config directory. ignore
			}

			// Both loaders throw ApplicationException when they find nothing, so Init fails if
			// there is no printer config or no template.
			LoadAvailablePrinters();
			LoadAvailableTemplates();
			if (!Directory.Exists(TempDirectory))
				Directory.CreateDirectory(TempDirectory);
		}

		public void LoadAndCheckData()
		{
			this.CurrentIssue = _geminiService.GetIssue(this.IssueId, true);
			if (this.CurrentIssue == null)
			{
				throw new ArgumentException(string.Format("Can not load Issue ID {0} from Gemini", IssueId));
			}

			// Throws before Title is touched if Template is blank or its config cannot be loaded.
			TemplateConfig templateConfig = LoadTemplateConfig(this.Template);
			this.Title = this.CurrentIssue.Title;
			// With the default limit of 40, a 50-character title becomes its first 39 characters
			// plus "...", which is 42 characters in all.
			if (this.Title.Length > templateConfig.MaxTitleLength)
			{
				this.Title = this.Title.Substring(0, templateConfig.MaxTitleLength - 1) + "...";
			}
		}

		public void CreateLabelStarOfficeXmlFile()
		{
			if (CurrentIssue == null) { throw new ArgumentNullException("GeminiLabelPrintService.CurrentIssue"); }
			if (CurrentPrinter == null) { throw new ArgumentNullException("GeminiLabelPrintService.CurrentPrinter"); }
			if (Template == null) { throw new ArgumentNullException("GeminiLabelPrintService.Template"); }
			// A Copies value below 1 is corrected on the service itself, not only in the job.
			if (Copies < 1 ) { Copies = 1; }

			LabelStarOfficeData lsoData = new LabelStarOfficeData();
			lsoData.Copies = Copies.ToString();
			lsoData.Printer = CurrentPrinter.PrinterDeviceName;
			// The layout is the template name plus .lbex inside the printer's label template
			// folder, so Template "Small" gives PathToLabelTemplates\Small.lbex.
			lsoData.Layout = Path.Combine(CurrentPrinter.PathToLabelTemplates, Template + ".lbex");
			lsoData.Fields = new LabelStarOfficeField[] {
				new LabelStarOfficeField() { Name = "URL", Value = CurrentIssue.IssueUrl + Environment.NewLine },
				new LabelStarOfficeField() { Name = "IssueId", Value = IssueId.ToString() },
				new LabelStarOfficeField() { Name = "Title", Value = Title }
			};

			// The name joins the template, the upper-cased user name, the machine name and the
			// current tick count, then drops characters not allowed in file names.
			string xmlFilename = FileUtility.RemoveInvalidFileNameCharacters(string.Format("{0}_{1}_{2}_{3}.xml", Template, Environment.UserName.ToUpper(), Environment.MachineName, DateTime.Now.Ticks));

			// The file is saved in the temp folder first and moved afterwards, so the watched
			// folder only receives it after it has been written in full.
			string tempXmlFilename = Path.Combine(TempDirectory, xmlFilename);
			lsoData.Save(tempXmlFilename);

			File.Move(tempXmlFilename, Path.Combine(CurrentPrinter.PathToStoreLabelXmlFile, xmlFilename));

			// succesful saved
		}

		private TemplateConfig LoadTemplateConfig(string templateName)
		{
			if (String.IsNullOrWhiteSpace(templateName)) { throw new ArgumentNullException("templateName"); }

			try
			{
				// Reads TemplateConfigPath\<name>.xml. Any load failure is rethrown as a general
				// Exception that names the template and carries the original as its inner
				// exception.
				return TemplateConfig.Load(Path.Combine(TemplateConfigPath, templateName + ".xml"));
			}
			catch(Exception ex)
			{
				throw new Exception("Can not load configuration file for template '" + templateName + "'", ex);
			}
		}

		private void LoadAvailableTemplates()
		{
			AvailableTemplates = new List<string>();

			if (Directory.Exists(TemplateConfigPath))
			{
				string[] templates = Directory.GetFiles(TemplateConfigPath, "*.xml");
				foreach (string template in templates)
				{
					AvailableTemplates.Add(Path.GetFileNameWithoutExtension(template));
				}
			}

			// The template names are the .xml file names without extension, sorted by the default
			// string comparer.
			AvailableTemplates = AvailableTemplates.OrderBy(pc => { return pc; }).ToList();

			if (AvailableTemplates.Count == 0) { throw new System.ApplicationException(string.Format("No template available. Check directory '{0}'", TemplateConfigPath)); }
		}

		private void LoadAvailablePrinters()
		{
			AvailablePrinters = new List<PrinterConfig>();

			if (Directory.Exists(RemotePrinterConfigPath))
			{
				string[] printerConfigFiles = Directory.GetFiles(RemotePrinterConfigPath, "*.xml");
				// A config file that fails to load stops the whole load, because errors from
				// PrinterConfig.Load are not caught.
				foreach (string printerConfigFile in printerConfigFiles)
				{
					PrinterConfig printerConfig = PrinterConfig.Load(printerConfigFile);
					AvailablePrinters.Add(printerConfig);
				}
			}

			if (Directory.Exists(LocalPrinterConfigPath))
			{
				string[] printerConfigFiles = Directory.GetFiles(LocalPrinterConfigPath, "*.xml");
				foreach (string printerConfigFile in printerConfigFiles)
				{
					PrinterConfig printerConfig = PrinterConfig.Load(printerConfigFile);
					// Local configs are marked only in memory. IsLocalPrinterConfig is ignored by
					// XML serialization and shows up as "(local)" in ToString.
					printerConfig.IsLocalPrinterConfig = true;
					AvailablePrinters.Add(printerConfig);
				}
			}

			// Remote and local configs are merged into one list ordered by display name.
			AvailablePrinters = AvailablePrinters.OrderBy(pc => { return pc.PrinterDisplayName; }).ToList();

			if (AvailablePrinters.Count == 0) { throw new System.ApplicationException("No printer configuration available. Check directories '" + RemotePrinterConfigPath + "' and '" + LocalPrinterConfigPath + "'"); }
		}

		public override string ToString()
		{
			return "RemotePrinterConfigPath = " + RemotePrinterConfigPath +
				" | LocalPrinterConfigPath = " + LocalPrinterConfigPath +
				" | TemplateConfigPath = " + TemplateConfigPath +
				" | TempDirectory = " + TempDirectory;
		}
	}

	/// <summary>
	/// Serializes to an LSO root with a version attribute, then layout, printer and copies
	/// elements, then one field element per entry. Each field's name attribute holds Name and its
	/// text holds Value.
	/// </summary>
	[System.Xml.Serialization.XmlRoot("LSO")]
	[Serializable]
	public class LabelStarOfficeData : XmlSerializableFileBase<LabelStarOfficeData>
	{
		[System.Xml.Serialization.XmlAttribute("version")]
		public string Version { get; set; }
		[System.Xml.Serialization.XmlElement("layout")]
		public string Layout { get; set; }
		[System.Xml.Serialization.XmlElement("printer")]
		public string Printer { get; set; }
		[System.Xml.Serialization.XmlElement("copies")]
		public string Copies { get; set; }
		[System.Xml.Serialization.XmlElement("field")]
		public LabelStarOfficeField[] Fields { get; set; }

		public LabelStarOfficeData()
		{
			Version = "1.0";
		}
	}

	[Serializable()]
	public class LabelStarOfficeField
	{
		[System.Xml.Serialization.XmlAttribute("name")]
		public string Name { get; set; }
		[System.Xml.Serialization.XmlText()]
		public string Value { get; set; }
	}

	/// <summary>
	/// PrinterSettings for XML serialization
	/// </summary>
	[Serializable()]
	public class PrinterConfig : XmlSerializableFileBase<PrinterConfig>
	{
		[System.Xml.Serialization.XmlElement("PrinterDisplayName")]
		public string PrinterDisplayName { get; set; }

		[System.Xml.Serialization.XmlElement("PrinterDeviceName")]
		public string PrinterDeviceName { get; set; }

		[System.Xml.Serialization.XmlElement("PathToLabelTemplates")]
		public string PathToLabelTemplates { get; set; }

		/// <summary>
		/// Path to store a temporary xml file which describe everything to print a label (Printer, Template, user defined fields...)
		/// LSO check the directory periodical if a new xml file is saved and print it
		/// </summary>
		[System.Xml.Serialization.XmlElement("PathToStoreLabelXmlFile")]
		public string PathToStoreLabelXmlFile { get; set; }

		[System.Xml.Serialization.XmlIgnore()]
		public bool IsLocalPrinterConfig { get; set; }

		public override string ToString()
		{
			// A null display name gives "" for a non-local config but " (local)" for a local one,
			// because concatenating null yields an empty string.
			string returnText = PrinterDisplayName;

			if (IsLocalPrinterConfig)
				returnText = PrinterDisplayName + " (local)";

			if (returnText == null)
				returnText = "";

			return returnText;
		}
	}

	/// <summary>
	/// TemplateConfig for XML serialization
	/// </summary>
	[Serializable()]
	public class TemplateConfig : XmlSerializableFileBase<TemplateConfig>
	{
		/// <summary>
		/// Length limit for issue titles, applied in LoadAndCheckData. The constructor sets 40 as
		/// the starting value.
		/// </summary>
		[System.Xml.Serialization.XmlElement("MaxTitleLength")]
		public int MaxTitleLength { get; set; }

		public TemplateConfig()
		{
			MaxTitleLength = 40;
		}
	}
}
