/*
 * Prints each written result as a label on a ZPL printer, reached over TCP or, when a debug output
 * path is set, written to a file instead. WriteResult takes a lock, opens a fresh
 * ZplPrinterConnection and asks for the label width and length. It then sends a preamble that
 * places the label origin at the left and top margins, and finally fills the configurable template
 * and sends it. Numeric tokens such as <Height-40> become the printable size, shifted by an
 * optional offset. Text tokens become hex-escaped UTF-8 field data. Plain reads, writes and
 * clearing throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Babel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Text;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Driver.Printer.Zpl
{
    [Composables.ComposableType(Composables.ComposableKind.TextualOutputChannel, ZplPrinter.PropertyNames.ComposableName)]
    public class ZplPrinter : DuplexMeasurementChannelBase<string, TextualChannelData>, ITextualOutputChannel
    {
        public const int DefaultPort = 9100;
        /// <summary>
        /// Take the simulated 560 by 400 label with the default margins: Width is 560-20-20 = 520
        /// and Height is 400-30-30 = 340. So &lt;Height-40&gt; gives 300, &lt;Height-20&gt; gives
        /// 320 and &lt;Height-160&gt; gives 180.
        /// </summary>
        public const string DefaultTemplate = "^XA" +
                         "^CI28 " +
                         /// Product name
                         "^AD^FO0,0,0<Product>^FS " +
                         /// Date
                         "^AD^FO0,<Height-40>,0<Date>^FS " +
                         /// Time
                         "^AD^FO0,<Height-20>,0<Time>^FS " +
                         /// Barcode
                         "^FO<Width>,60,1^BCN,<Height-160><Value>^FS " +
                         "^XZ";
        /// Offset lefthand side and top (= 0,0) of label to the position specified by MarginLeft and MarginTop respectively.
        private const string PrepareTemplate = "^XA " +
            "^LH<MarginLeft>,<MarginTop> " +
            "^LT0 " +
            "^LS0 " +
            "^XZ";

        public const int DefaultLeftMargin = 20;
        public const int DefaultRightMargin = 20;
        public const int DefaultTopMargin = 30;
        public const int DefaultBottomMargin = 30;

        /// <summary>
        /// Refreshed from the printer on every write under _lock, and read only inside WriteResult.
        /// </summary>
        private int _labelWidth;
        private int _labelHeight;

        private static class PropertyNames
        {
            //Composable specific
            internal const string ComposableName = "ZPL Printer";
            //Properties
            internal const string IsEnabled = "IsEnabled";
            internal const string DebugOutputPath = "DebugOutputPath";
            internal const string IpAddress = "IpAddress";
            internal const string Port = "Port";
            internal const string Template = "Template";

            internal const string MarginsCategoryName = "ZplPrinter_Margins_CategoryName";
            internal const string MarginLeft = "MarginLeft";
            internal const string MarginRight = "MarginRight";
            internal const string MarginTop = "MarginTop";
            internal const string MarginBottom = "MarginBottom";
        }

        #region Properties

        [Composables.Property(PropertyNames.IsEnabled, "Enabled", CategoryNames.General, "ZplPrinter_IsEnabled_Description", true, SortOrder = 2)]
        public override bool IsEnabled { get; set; }

        /// <summary>
        /// When this is not blank, output goes to this file instead of the network, and IpAddress
        /// and Port are not used.
        /// </summary>
        [Composables.Property(PropertyNames.DebugOutputPath, "ZplPrinter_DebugOutputPath_Name", CategoryNames.General, "ZplPrinter_DebugOutputPath_Description", SortOrder = 3, EditorType = EditorType.Path)]
        public string DebugOutputPath { get; set; }

        [Composables.Property(PropertyNames.IpAddress, "ZplPrinter_IpAddress_Name", CategoryNames.General, "ZplPrinter_IpAddress_Description", SortOrder = 4)]
        public string IpAddress { get; set; }

        [Composables.Property(PropertyNames.Port, "ZplPrinter_Port_Name", CategoryNames.General, "ZplPrinter_Port_Description", DefaultValue = DefaultPort, SortOrder = 5)]
        public int Port { get; set; }

        [Composables.Property(PropertyNames.Template, "ZplPrinter_Template_Name", CategoryNames.General, "ZplPrinter_Template_Description", DefaultValue = DefaultTemplate, SortOrder = 6)]
        public string Template { get; set; }

        /// <summary>
        /// All four margins are subtracted from the queried label size to get Width and Height;
        /// left and top also set the label origin in the preamble.
        /// </summary>
        [Composables.Property(PropertyNames.MarginLeft, "ZplPrinter_MarginLeft_Name", PropertyNames.MarginsCategoryName, "ZplPrinter_MarginLeft_Description", DefaultValue = DefaultLeftMargin, SortOrder = 10)]
        public int MarginLeft { get; set; }

        [Composables.Property(PropertyNames.MarginRight, "ZplPrinter_MarginRight_Name", PropertyNames.MarginsCategoryName, "ZplPrinter_MarginRight_Description", DefaultValue = DefaultRightMargin, SortOrder = 11)]
        public int MarginRight { get; set; }

        [Composables.Property(PropertyNames.MarginTop, "ZplPrinter_MarginTop_Name", PropertyNames.MarginsCategoryName, "ZplPrinter_MarginTop_Description", DefaultValue = DefaultTopMargin, SortOrder = 12)]
        public int MarginTop { get; set; }

        [Composables.Property(PropertyNames.MarginBottom, "ZplPrinter_MarginBottom_Name", PropertyNames.MarginsCategoryName, "ZplPrinter_MarginBottom_Description", DefaultValue = DefaultBottomMargin, SortOrder = 13)]
        public int MarginBottom { get; set; }

        #endregion Properties

        /// <summary>
        /// Serializes WriteResult so that only one connection and one label is in progress at a
        /// time.
        /// </summary>
        private readonly object _lock = new object();

        public ZplPrinter()
        {
            Name = PropertyNames.ComposableName;
        }

        /// <summary>
        /// Opens a connection and closes it at once, so an unreachable printer or an unopenable
        /// debug file raises an exception during initialization rather than at the first print.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            using (new ZplPrinterConnection(IpAddress, Port, DebugOutputPath))
            {
                // no-op
            }
        }

        public bool CanWrite => true;

        public bool CanClear => false;

        public TextualChannelParameter GetTextualChannelParameter()
        {
            return new TextualChannelParameter(Name, IsInitialized, false, CanWrite, ExtendedChannelType.TextFormat);
        }

        /// <summary>
        /// Plain string writes are refused; labels are printed only through WriteResult.
        /// </summary>
        protected override void OnWriting(string data)
        {
            throw new NotSupportedException();
        }

        protected override TextualChannelData OnReading()
        {
            throw new NotSupportedException();
        }

        public IStringResult ReadResult()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Numeric tokens are filled before text tokens. The text replacements contain only field
        /// commands, underscores and hex digits, so no inserted value can form a new token.
        /// </summary>
        public void WriteResult(IStringResult value)
        {
            lock (_lock)
            {
                using (var conn = new ZplPrinterConnection(IpAddress, Port, DebugOutputPath))
                {
                    // In simulation the connection answers with 560 and 400.
                    _labelWidth = conn.GetLabelWidth();
                    _labelHeight = conn.GetLabelHeight();

                    // Send a preamble first. ZLPs printer mutate their state from command to command, so to make sure
                    // the label is consistently printed with the correct offsets data we have to set them for each printing.
                    var preparation = PrepareTemplate;
                    preparation = ReplaceNumberToken(preparation, "MarginLeft", MarginLeft);
                    preparation = ReplaceNumberToken(preparation, "MarginTop", MarginTop);
                    conn.Send(preparation);

                    var template = Template;
                    template = ReplaceNumberToken(template, "Width", _labelWidth - MarginLeft - MarginRight);
                    template = ReplaceNumberToken(template, "Height", _labelHeight - MarginTop - MarginBottom);
                    template = ReplaceTextToken(template, "Date", value.TimeStamp.ToString("d", Babel.Babel.CurrentCulture));
                    template = ReplaceTextToken(template, "Time", value.TimeStamp.ToString("T", Babel.Babel.CurrentCulture));
                    // Reads CycleInformation.ProductName by reflection; a null anywhere along that
                    // path prints an empty product name.
                    template = ReplaceTextToken(template, "Product", ReflectionHelper.GetPropertyValue(value, "CycleInformation")?.GetPropertyValue("ProductName")?.ToString() ?? "");
                    template = ReplaceTextToken(template, "Value", value.Value ?? "");
                    conn.Send(template);
                }
            }
        }

        public void ClearResult()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Hides CanRead always and shows DebugOutputPath only in service mode; Single throws if
        /// either name is missing or appears twice.
        /// </summary>
        protected override List<Composables.PropertyAttribute> UpdateComposableProperties(List<Composables.PropertyAttribute> properties)
        {
            var retVal = base.UpdateComposableProperties(properties);
            retVal.Single(x => x.Name == nameof(CanRead)).IsVisible = false;
            retVal.Single(x => x.Name == nameof(DebugOutputPath)).IsVisible = Composables.ComposableBase.ServiceMode;
            return retVal;
        }

        /// <summary>
        /// Replaces every &lt;name…&gt; token with value, adjusted by at most one + or - offset.
        /// Spaces are removed first, so &lt;Height - 40&gt; with value 340 becomes Height-40 and
        /// splits into Height and 40. The character after Height is '-', so 300 is inserted. With
        /// no operator or more than one, the bare value is used, and a non-numeric offset throws.
        /// The loop ends because each replacement contains only digits and a sign.
        /// </summary>
        private static string ReplaceNumberToken(string template, string name, int value)
        {
            // <Height-40>
            var regex = new Regex(@"[<](?<Expression>" + name + @"[^>]*)[>]", RegexOptions.Compiled);
            while (regex.IsMatch(template))
            {
                var match = regex.Match(template);
                var expression = match.Groups["Expression"].Value.Replace(" ", "");
                var adjustment = 0;
                var adjustmentParts = expression.Split('-', '+');
                if (adjustmentParts.Length == 2)
                {
                    if (expression[adjustmentParts[0].Length] == '-')
                    {
                        adjustment = value - int.Parse(adjustmentParts[1], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        adjustment = value + int.Parse(adjustmentParts[1], CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    adjustment = value;
                }
                template = template.Substring(0, match.Index) + adjustment.ToString(CultureInfo.InvariantCulture) + template.Substring(match.Index + match.Length);
            }
            return template;
        }
        /// <summary>
        /// Replaces each exact &lt;name&gt; token with ^FH^FD followed by value's UTF-8 bytes as
        /// _xx lowercase hex pairs. For example, 'Ä' (bytes C3 84) becomes ^FH^FD_c3_84, and an
        /// empty value leaves just ^FH^FD. The result is pure ASCII and passes the connection's
        /// ASCII encoding unchanged.
        /// </summary>
        private static string ReplaceTextToken(string template, string name, string value)
        {
            var regex = new Regex(@"[<](?<Expression>" + name + @")[>]", RegexOptions.Compiled);
            while (regex.IsMatch(template))
            {
                var match = regex.Match(template);
                var streamedValue = "^FH^FD" + string.Join("", Encoding.UTF8.GetBytes(value).Select(c => "_" + c.ToString("x2", CultureInfo.InvariantCulture)));
                template = template.Substring(0, match.Index) + streamedValue + template.Substring(match.Index + match.Length);
            }
            return template;
        }
    }
}
