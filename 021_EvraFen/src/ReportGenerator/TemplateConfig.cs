/*
 * Holds the page layout, the header and footer settings and the list of HTML targets for a report
 * template, and is stored as an XML file through XmlSerializableFileBase. Header and footer texts
 * may hold real line breaks in memory. GetInstanceToSave returns a copy in which CR and LF are
 * replaced by the two-character sequences \r and \n, and UpdateLoadedInstance turns those back
 * into line breaks. Clone is a deep copy, so the targets of a copy can be edited without affecting
 * the original.
 */
using System.Linq;
using System.Xml.Serialization;
using EvraFen.Xml;

namespace EvraFen.ReportGenerator
{
  [System.Serializable()]
  public class TemplateConfig : XmlSerializableFileBase<TemplateConfig>
  {
    [XmlElement("PageSize")]
    public string PageSize { get; set; }

    [XmlElement("Orientation")]
    public string Orientation { get; set; }

    [XmlElement("PageHeight")]
    public string PageHeight { get; set; }

    [XmlElement("PageWidth")]
    public string PageWidth { get; set; }

    [XmlElement("MarginTop")]
    public string MarginTop { get; set; }

    [XmlElement("MarginBottom")]
    public string MarginBottom { get; set; }

    [XmlElement("MarginRight")]
    public string MarginRight { get; set; }

    [XmlElement("MarginLeft")]
    public string MarginLeft { get; set; }

    [XmlElement("HeaderFontSize")]
    public int HeaderFontSize { get; set; }

    [XmlElement("HeaderSpacing")]
    public int HeaderSpacing { get; set; }

    [XmlElement("HeaderLeft")]
    public string HeaderLeft { get; set; }

    [XmlElement("HeaderCenter")]
    public string HeaderCenter { get; set; }

    [XmlElement("HeaderRight")]
    public string HeaderRight { get; set; }

    [XmlElement("FooterFontSize")]
    public int FooterFontSize { get; set; }

    [XmlElement("FooterSpacing")]
    public int FooterSpacing { get; set; }

    [XmlElement("FooterLeft")]
    public string FooterLeft { get; set; }

    [XmlElement("FooterCenter")]
    public string FooterCenter { get; set; }

    [XmlElement("FooterRight")]
    public string FooterRight { get; set; }

    /// <summary>
    /// XmlElement on the collection writes each TargetConfig as its own Targets element, with no
    /// wrapper.
    /// </summary>
    [XmlElement("Targets")]
    public TargetConfigCollection Targets { get; set; }

    public TemplateConfig()
    {
      PageSize = "A4";
      Orientation = "Portrait";
      PageHeight = string.Empty;
      PageWidth = string.Empty;
      MarginTop = "25mm";
      MarginBottom = "25mm";
      MarginRight = "20mm";
      MarginLeft = "20mm";
      HeaderFontSize = 9;
      HeaderSpacing = 7;
      HeaderLeft = "ZENLELIO | Spectroscopy";
      HeaderCenter = string.Empty;
      HeaderRight = "intern";
      FooterFontSize = 9;
      FooterSpacing = 7;
      // FooterLeft and FooterCenter hold real CR and LF characters, while FooterRight holds the
      // two-character sequences \r\n, which only RestoreNewLine on a loaded instance turns into
      // line breaks.
      FooterLeft = "{{ReportTitle}}\r\n{{ReportDate}} - {{ReportTime}}";
      FooterCenter = "vertraulich\r\n";
      FooterRight = "Seite [page] von [topage]\\r\\nErstellt von {{ReportAuthor}}";
      Targets = new TargetConfigCollection();
    }

    public TargetConfig GetTargetConfig(string htmlTarget)
    {
      // Compares HtmlTarget with case-sensitive ordinal Equals and returns the first match, or
      // null if there is none; every target needs a non-null HtmlTarget, or the lookup throws.
      return Targets.FirstOrDefault(config => config.HtmlTarget.Equals(htmlTarget));
    }

    public TemplateConfig Clone()
    {
      // The new instance starts with the constructor defaults, and all of them are overwritten
      // below.
      var newConfig = new TemplateConfig();

      newConfig.PageSize = PageSize;
      newConfig.Orientation = Orientation;
      newConfig.PageHeight = PageHeight;
      newConfig.PageWidth = PageWidth;
      newConfig.MarginTop = MarginTop;
      newConfig.MarginBottom = MarginBottom;
      newConfig.MarginRight = MarginRight;
      newConfig.MarginLeft = MarginLeft;
      newConfig.HeaderFontSize = HeaderFontSize;
      newConfig.HeaderSpacing = HeaderSpacing;
      newConfig.HeaderLeft = HeaderLeft;
      newConfig.HeaderCenter = HeaderCenter;
      newConfig.HeaderRight = HeaderRight;
      newConfig.FooterFontSize = FooterFontSize;
      newConfig.FooterSpacing = FooterSpacing;
      newConfig.FooterLeft = FooterLeft;
      newConfig.FooterCenter = FooterCenter;
      newConfig.FooterRight = FooterRight;

      // Clear leaves the copy holding only cloned targets, and cloning each TargetConfig keeps the
      // two configs from sharing target objects.
      newConfig.Targets.Clear();
      foreach (TargetConfig targetConfig in Targets)
      {
        newConfig.Targets.Add(targetConfig.Clone());
      }

      return newConfig;
    }

    protected override TemplateConfig GetInstanceToSave()
    {
      // A clone is masked rather than this instance, so the live values keep their real line
      // breaks; "A\r\nB" is saved as A, a backslash, r, a backslash, n, and then B.
      var config = Clone();

      config.HeaderLeft = MaskNewLine(config.HeaderLeft);
      config.HeaderCenter = MaskNewLine(config.HeaderCenter);
      config.HeaderRight = MaskNewLine(config.HeaderRight);
      config.FooterLeft = MaskNewLine(config.FooterLeft);
      config.FooterCenter = MaskNewLine(config.FooterCenter);
      config.FooterRight = MaskNewLine(config.FooterRight);

      return config;
    }

    protected override TemplateConfig UpdateLoadedInstance(TemplateConfig instance)
    {
      // Edits the loaded instance in place and passes null through unchanged.
      if (instance == null)
      {
        return null;
      }

      instance.HeaderLeft = RestoreNewLine(instance.HeaderLeft);
      instance.HeaderCenter = RestoreNewLine(instance.HeaderCenter);
      instance.HeaderRight = RestoreNewLine(instance.HeaderRight);
      instance.FooterLeft = RestoreNewLine(instance.FooterLeft);
      instance.FooterCenter = RestoreNewLine(instance.FooterCenter);
      instance.FooterRight = RestoreNewLine(instance.FooterRight);

      return instance;
    }

    private static string RestoreNewLine(string value)
    {
      // Any \r or \n typed as literal text is also converted, because the saved form cannot tell
      // it apart from a masked line break.
      value = value.Replace("\\r", "\r");
      value = value.Replace("\\n", "\n");

      return value;
    }

    private static string MaskNewLine(string value)
    {
      // CR is replaced before LF and each becomes two characters, so a CRLF pair turns into four
      // characters; the six header and footer values must not be null.
      value = value.Replace("\r", "\\r");
      value = value.Replace("\n", "\\n");

      return value;
    }
  }
}
