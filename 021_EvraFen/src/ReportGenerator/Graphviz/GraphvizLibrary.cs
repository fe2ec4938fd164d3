/*
 * Turns a graph of nodes and connections into an SVG image by writing DOT text and running the
 * Graphviz dot executable, then wraps the result for HTML embedding. GraphvizCreator.CreateGraph
 * drives the sequence: it makes a fresh temp folder, CreateDotFile writes GraphData using each
 * GraphNode's GetDotNodeCode, CreatePngFile runs dot to render graphviz.svg, and the SVG is loaded
 * into an SvgImage before CreateHtmlExampleFile writes a preview page beside it. SvgImage reads
 * the root svg width and height once, when it is built. It uses them to choose the one size
 * attribute to emit on a base64 data-URI img tag, so the browser keeps the aspect ratio.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Policy;
using System.Text;
using System.Xml;

namespace EvraFen.ReportGenerator.Graphviz
{
  /// <summary>
  /// A directed edge between two node ids; Source and Target should match GraphNode.Id values,
  /// since dot otherwise creates extra nodes with default attributes.
  /// </summary>
  public class GraphConnection
  {
    public string Source { get; set; }

    public string Target { get; set; }

    public string Label { get; set; }

    public GraphConnection()
    {
    }

    public GraphConnection(string source, string target)
        : this(source, target, null)
    {
    }

    /// <summary>
    /// A null label is written as an empty label, because string concatenation in CreateDotFile
    /// turns null into "".
    /// </summary>
    public GraphConnection(string source, string target, string label)
        : this()
    {
        Source = source;
        Target = target;
        Label = label;
    }
  }

  public class GraphData
  {
    public List<GraphNode> Nodes { get; set; }

    public List<GraphConnection> Connections { get; set; }

    /// <summary>
    /// Both lists start empty rather than null, so CreateDotFile can iterate them for a graph with
    /// no nodes or edges and still produce "digraph G { }".
    /// </summary>
    public GraphData()
    {
      Nodes = new List<GraphNode>();
      Connections = new List<GraphConnection>();
    }
  }

  public class GraphNode
  {
    public string Id { get; set; }

    public string Label { get; set; }

    public string Xlabel { get; set; }

    public double Width { get; set; }

    public double Height { get; set; }

    public ShapeType Shape { get; set; }

    public StyleType Style { get; set; }

    public ColorType Color { get; set; }

    public ColorType FontColor { get; set; }

    public FontType FontName { get; set; }

    public uint FontSize { get; set; }

    /// <summary>
    /// Defaults give a 0.75 by 0.5 inch filled blue box with white 11-point Arial text; Graphviz
    /// measures node width and height in inches.
    /// </summary>
    public GraphNode()
    {
      Shape = ShapeType.Box;
      Style = StyleType.Filled;
      Color = ColorType.Blue;
      FontColor = ColorType.White;
      FontName = FontType.Arial;
      Width = 0.75;
      Height = 0.5;
      FontSize = 11;
    }

    public GraphNode(string id, string label)
        : this(id, label, ShapeType.Box)
    {
    }

    public GraphNode(string id, string label, ShapeType shape)
        : this()
    {
        Id = id;
        Label = label;
        Shape = shape;
    }

    /// <summary>
    /// Builds one DOT node statement. Enum values are written by name in lower case, so
    /// ShapeType.Box becomes shape="box", while FontName keeps the casing of its enum name. Width
    /// and Height use a NumberFormatInfo whose decimal separator is ".", so 0.75 stays "0.75" even
    /// when the current culture would write "0,75". Id, Label and Xlabel are inserted verbatim, and
    /// a null Xlabel is written as xlabel="".
    /// </summary>
    public string GetDotNodeCode()
    {
      return Id + " [label=\"" + Label + "\", xlabel=\"" + Xlabel + "\", width=\"" + Width.ToString(new NumberFormatInfo() { NumberDecimalSeparator = "." }) + "\", height=\"" + Height.ToString(new NumberFormatInfo() { NumberDecimalSeparator = "." }) + "\", shape=\"" + Shape.ToString().ToLower() + "\", style=\"" + Style.ToString().ToLower() + "\", color=\"" + Color.ToString().ToLower() + "\", fontcolor=\"" + FontColor.ToString().ToLower() + "\", " + String.Format("fontname=\"{0}\"", FontName) + String.Format("fontsize=\"{0}\"", FontSize) + "];";
    }
  }

  public class GraphvizCreator
  {
    public const string DefaultGraphvizDirectoryName = "Graphviz";

    public static string DefaultGraphvizDirectory
    {
      get
      {
        // Resolves to a "Graphviz" subfolder of the directory that holds the executing assembly.
        return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), DefaultGraphvizDirectoryName);
      }
    }

    public string GraphvizDirectory { get; set; }

    public string GraphvizExecutable
    {
      // dot.exe is expected directly inside GraphvizDirectory; nothing checks that it exists
      // before Process.Start.
      get { return Path.Combine(GraphvizDirectory, "dot.exe"); }
    }

    public int Timeout { get; set; }
    
    public GraphvizCreator(string graphvizDirectory)
    {
      GraphvizDirectory = graphvizDirectory;
      // Milliseconds passed to Process.WaitForExit: 5 * 60 * 1000 = 300000, which is five minutes.
      Timeout = 5 * 60 * 1000;
    }

    /// <summary>
    /// Uses a new temp folder for each call, so calls made at the same time keep their files apart.
    /// </summary>
    public SvgImage CreateGraph(GraphData graphData)
    {
      // The folder is Graphviz under the system temp path, followed by a new guid written as 32
      // hex digits without hyphens, so the existence check below almost never finds it. The folder
      // and its files are left in place after the call, and the returned SvgImage.FileName points
      // into it.
      string tempGraphDirectory = Path.Combine(Path.Combine(Path.GetTempPath(), DefaultGraphvizDirectoryName), Guid.NewGuid().ToString("N"));
      if (!Directory.Exists(tempGraphDirectory))
      {
        Directory.CreateDirectory(tempGraphDirectory);
      }

      string dotFile = Path.Combine(tempGraphDirectory, "graphviz.gv");
      CreateDotFile(graphData, dotFile);

      string svgFile = Path.Combine(tempGraphDirectory, "graphviz.svg");
      // Must run after CreateDotFile, since it throws when the DOT file is missing; it renders the
      // DOT file into svgFile.
      CreatePngFile(dotFile, svgFile);

      // The SvgImage constructor reads and parses the file at once, so Width and Height are known
      // before the HTML example uses them.
      SvgImage svgImage = new SvgImage(svgFile);
      CreateHtmlExampleFile(svgImage);

      return svgImage;
    }

    private void CreateDotFile(GraphData graphData, string file)
    {
      string graphContent = "digraph G" + Environment.NewLine + "{" + Environment.NewLine;
      // Create nodes
      foreach (GraphNode graphNode in graphData.Nodes)
      {
        graphContent = graphContent + "\t" + graphNode.GetDotNodeCode() + Environment.NewLine;
      }

      // Create connections
      foreach (GraphConnection connection in graphData.Connections)
      {
        // In DOT an edge attribute statement sets the default for every later edge, so the label
        // is reset before each edge; without this, a connection with an empty label would take the
        // previous connection's label.
        graphContent = graphContent + "\tedge [label=\"" + connection.Label + "\"];" + Environment.NewLine;
        graphContent = graphContent + "\t" + connection.Source + " -> " + connection.Target + ";" + Environment.NewLine;
      }

      graphContent = graphContent + "}";

      if (File.Exists(file))
      {
        File.Delete(file);
      }

      // Written as UTF-8 without a byte order mark, which is the charset DOT expects by default.
      File.WriteAllText(file, graphContent, new UTF8Encoding(false));
    }

    private void CreatePngFile(string dotFile, string svgFile)
    {
      // Runs dot synchronously with "-Tsvg <dot> -o <svg>" from GraphvizDirectory, and throws
      // unless the output file exists afterwards.
      if (!File.Exists(dotFile))
      {
        throw new ArgumentException(string.Format("DOT file '{0}' missing", dotFile));
      }

      // The old SVG is deleted so that the File.Exists check after the run reflects only this
      // run's output.
      if (File.Exists(svgFile))
      {
        File.Delete(svgFile);
      }

      ProcessStartInfo processStartInfo = new ProcessStartInfo()
      {
        CreateNoWindow = true,
        WorkingDirectory = GraphvizDirectory,
        FileName = GraphvizExecutable,
        Arguments = string.Format("-Tsvg \"{0}\" -o \"{1}\"", dotFile, svgFile),
        UseShellExecute = false,
        RedirectStandardOutput = false,
        RedirectStandardError = false
      };

      // A createGraph.cmd script with the same quoted command and a closing pause is written next
      // to the DOT file; it is only written here and never executed.
      string cmdFile = Path.Combine(Path.GetDirectoryName(dotFile), "createGraph.cmd");
      if (File.Exists(cmdFile))
      {
        File.Delete(cmdFile);
      }
      File.WriteAllText(cmdFile, "\"" + processStartInfo.FileName + "\" " + processStartInfo.Arguments + Environment.NewLine + "pause");

      using (Process process = new Process())
      {
        process.StartInfo = processStartInfo;
        process.Start();
        // If dot does not exit within Timeout milliseconds, an exception without a message is
        // thrown.
        if (!process.WaitForExit(Timeout))
        {
          throw new Exception();
        }

        // Success is judged by whether the output file exists, not by the exit code, so a file
        // produced with a nonzero exit code is accepted.
        if (!File.Exists(svgFile))
        {
          if (process.ExitCode != 0)
          {
            // RedirectStandardError is false in the start info above, so the message takes the
            // exit-code form, for example "Process exited with code 1.".
            string processOutput = (processStartInfo.RedirectStandardError) ? process.StandardError.ReadToEnd() : string.Format("Process exited with code {0}.", process.ExitCode);
            throw new Exception(string.Format("Graphviz creation of '{0}' failed. Graphviz output: \r\n{1}", dotFile, processOutput));
          }
          else
          {
            // Exit code 0 with no output file gets its own message, which names the missing SVG
            // path.
            throw new Exception(string.Format("Graphviz creation of '{0}' failed. Reason: Output file '{1}' not found.", dotFile, svgFile));
          }
        }
      }

    }

    /// <summary>
    /// create a very small HTML example file to enable and check the visual representation of svg graph
    /// </summary>
    private void CreateHtmlExampleFile(SvgImage svgImage)
    {
      // SVG image must exist
      string svgFile = svgImage.FileName;
      // The SVG is shown twice: once through a relative img src holding only the file name, and
      // once inline as base64, scaled with normHeight 900 and normWidth 600.
      if (!File.Exists(svgFile))
      {
        throw new ArgumentException(string.Format("SVG file '{0}' missing", svgFile));
      }

      string htmlFile = Path.Combine(Path.GetDirectoryName(svgFile), "example.html");
      if (File.Exists(htmlFile))
      {
        File.Delete(htmlFile);
      }

      // The relative src resolves only when the page is opened from the folder that holds the SVG,
      // while the base64 copy needs no outside file.
      string content = "<html>" + Environment.NewLine +
                       "<head>" + Environment.NewLine +
                       "</head>" + Environment.NewLine +
                       "<body>" + Environment.NewLine +
                       "File:" + Environment.NewLine +
                       "<br>" + Environment.NewLine +
                       "<img src=\"" + Path.GetFileName(svgFile) + "\"/>" + Environment.NewLine +
                       "<hr>" + Environment.NewLine +
                       "Base 64:" + Environment.NewLine +
                       "<br>" + Environment.NewLine +
                       svgImage.GetImageHtmlCodeDefinedSize(string.Empty, 900, 600) + Environment.NewLine +
                       "</body>" + Environment.NewLine +
                       "</html>";

      File.WriteAllText(htmlFile, content);
    }
  }

  /// <summary>
  /// Holds the text of an SVG file and the size of its root element, and renders it as an HTML img
  /// tag with a data URI.
  /// </summary>
  public class SvgImage
  {
    public string Content { get; set; }

    /// <summary>
    /// Recomputed from Content on every access, so a change to Content shows up in the next tag
    /// built.
    /// </summary>
    public string Base64Content
    {
      // Encoded as UTF-8, which matches the encoding of the SVG written by Graphviz.
      get { return Convert.ToBase64String(new UTF8Encoding(false).GetBytes(Content)); }
    }

    public string FileName { get; set; }

    public int Height { get; set; }

    public int Width { get; set; }

    /// <summary>
    /// Throws ArgumentException for a missing file; XML parse errors from AnalyseSvgImage are not
    /// caught and surface from the constructor.
    /// </summary>
    public SvgImage(string fileName)
    {
      if (!File.Exists(fileName))
      {
        throw new ArgumentException(string.Format("SVG file '{0}' missing", fileName));
      }

      FileName = fileName;
      Content = File.ReadAllText(fileName);
      AnalyseSvgImage();
    }

    private void AnalyseSvgImage()
    {
      XmlDocument document = new XmlDocument();
      document.LoadXml(Content);

      // Only the first svg element is read; when there is none, or it has no attributes, Height
      // and Width keep their default of 0.
      XmlNodeList svgNodeList = document.GetElementsByTagName("svg");
      if (svgNodeList.Count == 0)
      {
        return;
      }

      XmlNode svgNode = svgNodeList[0];
      if (svgNode == null || svgNode.Attributes == null)
      {
        return;
      }

      try
      {
        XmlAttribute heightAttribute = svgNode.Attributes["height"];
        // A value like "404pt" becomes 404 once "pt" is removed; a fractional value such as
        // "404.50pt", or a missing attribute, throws and is caught below.
        Height = Convert.ToInt32(heightAttribute.Value.Replace("pt", string.Empty));

        XmlAttribute widthAttribute = svgNode.Attributes["width"];
        Width = Convert.ToInt32(widthAttribute.Value.Replace("pt", string.Empty));
      }
      catch (Exception)
      {
        // Both are reset together, so a valid height with an unreadable width still gives 0 for
        // each; the tag builders below then emit no size attribute.
        Height = 0;
        Width = 0;
      }
    }

    public string GetImageHtmlCodeDefinedSize(string alternativeText, int normHeight, int normWidth)
    {
      /* Return the scaled image with width and height set to a value which is best for our purpose
       * - if normHeight / normWidth is greater than Height/Width, set height="normHeight"
       * - otherwise set width="normWidth"
      */

      string height = string.Empty;
      string width = string.Empty;
      // A zero or negative dimension skips scaling, and the tag carries no size attribute, so the
      // image shows at its own size.
      if (Height > 0 && Width > 0 && normHeight > 0 && normWidth > 0)
      {
        // Exactly one attribute is set, so the browser derives the other from the SVG's aspect
        // ratio. For example, Height 400 and Width 200 give 2.0, which is above 900/600 = 1.5, so
        // height="900" and the width follows as 450; Height 200 and Width 400 give 0.5, so
        // width="600" and the height follows as 300.
        if ((double)Height / Width > (double)normHeight / normWidth)
        {
          height = string.Format(" height=\"{0}\"", normHeight);
        }
        else
        {
          width = string.Format(" width=\"{0}\"", normWidth);
        }
      }

      // alternativeText is inserted as given inside the alt attribute.
      return "<img" + height + width + " src=\"data:image/svg+xml;base64," + Base64Content + "\" alt=\"" + alternativeText + "\" />";
    }

    public string GetImageHtmlCodeReducedSize(string alternativeText, int maxHeight, int maxWidth)
    {
      /* Return the scaled image with width and height set to a value less than the maximum
       * - if this.Height will be reduced but not the width, set height="maxHeight"
       * - if this.Width will be reduced but not the height, set width="maxWidth"
       * - if height and width wants to be reduced
       *      if height * (maxWitdh/width) > maxHeight, set height="maxHeight
       *      otherwise set width="maxWidth"
       * 
       * Valid rules must fit with relative graph proportions
      */

      string height = string.Empty;
      string width = string.Empty;
      // Unlike GetImageHtmlCodeDefinedSize, an image that fits both limits gets no size attribute
      // and is never enlarged. The three conditions below exclude each other, so at most one
      // attribute is set.
      if (Height > 0 && Width > 0 && maxHeight > 0 && maxWidth > 0)
      {
        if (Height > maxHeight && Width <= maxWidth)
        {
          height = string.Format(" height=\"{0}\"", maxHeight);
        }

        if (Height <= maxHeight && Width > maxWidth)
        {
          width = string.Format(" width=\"{0}\"", maxWidth);
        }

        if (Height > maxHeight && Width > maxWidth)
        {
          // Scales by the width ratio and checks whether the height would still be too large. For
          // example, with Height 800, Width 1000 and limits of 600 by 600, 800 * 0.6 = 480 fits
          // within 600, so width="600" and the height becomes 480; with Height 1000 and Width 800
          // it would be 750, so height="600" is set instead.
          if (Height * ((double)maxWidth / Width) > maxHeight)
          {
            height = string.Format(" height=\"{0}\"", maxHeight);
          }
          else
          {
            width = string.Format(" width=\"{0}\"", maxWidth);
          }
        }
      }

      return "<img" + height + width + " src=\"data:image/svg+xml;base64," + Base64Content + "\" alt=\"" + alternativeText + "\" />";
    }
  }
}
