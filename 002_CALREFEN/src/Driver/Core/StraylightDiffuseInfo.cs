/*
 * Builds a diffuse straylight correction from configuration lines keyed by
 * MyExtension.STRAYLIGHTDIFFUSE. Both constructors parse the text through InterpreteConfigTxt and
 * keep the keyed lines in ConfigLines. They create a StraylightDiffuse only when filters were
 * produced, and IsAvailable reports whether that happened.
 */
using CALREFEN.Common.Extensions;
using CALREFEN.Math.Compensation;
using System;
using System.Globalization;
using System.Linq;


namespace CALREFEN.Driver.Core
{
    public class StraylightDiffuseInfo
    {
        /// <summary>
        /// Leaves Info null, so IsAvailable is false.
        /// </summary>
        public StraylightDiffuseInfo()
        {
        }

        public StraylightDiffuseInfo(string moduleSerial, double[] origWavelengths, string[] cfg)
        {
            InterpreteConfigTxt(moduleSerial, cfg, origWavelengths, out var filters, out var weightFactor, out var straylightLines);
            ConfigLines = straylightLines;
            if (filters != null && filters.Length > 0)
            {
                Info = new StraylightDiffuse(filters, origWavelengths, weightFactor);
            }
        }

        public StraylightDiffuseInfo(string moduleSerial, double[] origWavelengths, string cfg)
        {
            InterpreteConfigTxt(moduleSerial, cfg, origWavelengths, out var filters, out var weightFactor, out var straylightLines);
            ConfigLines = straylightLines;
            if (filters != null && filters.Length > 0)
            {
                Info = new StraylightDiffuse(filters, origWavelengths, weightFactor);
            }
        }
        public StraylightDiffuse Info { get; }
        public string[] ConfigLines { get; }

        public bool IsAvailable => Info != null;

        /// <summary>
        /// Splits the text on the notes line separator and delegates to the line-based overload.
        /// </summary>
        private static void InterpreteConfigTxt(string moduleSerial, string cfg, double[] origWavelengths, out StraylightFilter[] filters, out double weightFactor, out string[] diffuseStrayLightLines)
        {
            string[] lines = cfg.Split(new string[] { MyExtension.NOTES_LINE_SEPERATOR }, StringSplitOptions.None);
            InterpreteConfigTxt(moduleSerial, lines, origWavelengths, out filters, out weightFactor, out diffuseStrayLightLines);
        }

        /// <summary>
        /// Uses the first keyed line whose serial part, between the key and '=', equals
        /// moduleSerial after TrimLeadingZeros, ignoring case, and that holds at least two values:
        /// a weight factor, a filter count N, then N triples, one per StraylightFilter. Example: N
        /// = 2 reads values[2] through values[7]. Any parse or index failure sets filters to null,
        /// leaving the object unavailable.
        /// </summary>
        private static void InterpreteConfigTxt(string moduleSerial, string [] lines, double[] origWavelengths, out StraylightFilter[] filters, out double weightFactor, out string[] diffuseStrayLightLines)
        {
            filters = null;
            weightFactor = 0.0;
            diffuseStrayLightLines = null;
            try
            {
                string key = MyExtension.STRAYLIGHTDIFFUSE;
                diffuseStrayLightLines = lines.Where(line => line.StartsWith(key, true, null)).ToArray();
                // A cloned culture format with '.' as decimal separator and no group separator, so
                // "0.25" parses the same under any current culture.
                var numberFormat = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
                numberFormat.NumberDecimalSeparator = ".";
                numberFormat.NumberGroupSeparator = string.Empty;
                int index = key.Length;
                foreach (var diffuseStrayLightLine in diffuseStrayLightLines)
                {
                    string[] items = diffuseStrayLightLine.Split(new char[] { '=' });
                    if (String.Compare(items[0].Substring(index, items[0].Length - index).TrimLeadingZeros(), moduleSerial, true) == 0)
                    {
                        string[] values = items[1].Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                        // A matching line with fewer than two values is passed over and the search
                        // continues.
                        if (values.Length >= 2)
                        {
                            weightFactor = double.Parse(values[0], numberFormat);
                            int noOfWavelengthPoints = Convert.ToInt32(values[1]);
                            if (noOfWavelengthPoints > 0)
                            {
                                filters = new StraylightFilter[noOfWavelengthPoints];
                                for (int i = 0; i < noOfWavelengthPoints; i++)
                                {
                                    filters[i] = new StraylightFilter(double.Parse(values[2 + i * 3], numberFormat), double.Parse(values[2 + i * 3 + 1], numberFormat), double.Parse(values[2 + i * 3 + 2], numberFormat));
                                }
                            }
                            else
                            {
                                // A count of zero or less yields one filter with all three
                                // parameters at the smallest original wavelength, taken from
                                // whichever end of the axis is lower.
                                filters = new StraylightFilter[1];
                                double origWavelengthMin = System.Math.Min(origWavelengths[0], origWavelengths[origWavelengths.Length - 1]);
                                filters[0] = new StraylightFilter(origWavelengthMin, origWavelengthMin, origWavelengthMin);
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                filters = null;
            }
        }
    }
}
