/*
 * Reads a module's temperature compensation parameters from configuration text: lines starting
 * with the TEMPERATURE key are searched for the module serial, and the four ';'-separated values
 * after '=' fill Eps0, LambdaMax, LambdaLim and A2Eg. IsAvailable becomes true only after all four
 * have parsed and LambdaLim exceeds LambdaMax; ConfigLine keeps the chosen line. Neither
 * constructor reads its wavelengths argument.
 */
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Driver.Core
{
    public class TemperatureCompensationInfo
    {
        /// <summary>
        /// Leaves IsAvailable false, every parameter 0 and ConfigLine null.
        /// </summary>
        public TemperatureCompensationInfo()
        {

        }

        public TemperatureCompensationInfo(string moduleSerial, double[] origWavelengths, string[] cfg, bool correctIfPossible)
        {
            InterpreteTemperatureConfigTxt(moduleSerial, cfg, out string configLine, correctIfPossible);
            ConfigLine = configLine;
        }

        public TemperatureCompensationInfo(string moduleSerial, double[] origWavelengths, string cfg, bool correctIfPossible)
        {
            InterpreteTemperatureConfigTxt(moduleSerial, cfg, out string configLine, correctIfPossible);
            ConfigLine = configLine;
        }

        public bool IsAvailable { get; private set; }

        public double Eps0 { get; private set; }

        public double LambdaMax { get; private set; }

        public double LambdaLim { get; private set; }

        public double A2Eg { get; private set; }

        public string ConfigLine { get; }

        private void InterpreteTemperatureConfigTxt(string moduleSerial, string cfg, out string temperatureLine, bool correctIfPossible)
        {
            // Splits only on "\r\n"; text with bare "\n" line ends stays one line, so only its
            // first line can match the key.
            string[] parts = cfg.Split(new string[]
                                           {
                                               MyExtension.NOTES_LINE_SEPERATOR
                                           },
                                       StringSplitOptions.None);

            InterpreteTemperatureConfigTxt(moduleSerial, parts, out temperatureLine, correctIfPossible);
        }

        private void InterpreteTemperatureConfigTxt(string moduleSerial, string[] lines, out string temperatureLine, bool correctIfPossible)
        {
            IsAvailable = false;
            temperatureLine = null;

            string key = MyExtension.TEMPERATURE;

            // The key match ignores case. The first line whose serial matches is used; if none
            // matches, the first line with the key is kept.
            string[] ll = lines.Where(line => line.StartsWith(key, true, null)).ToArray();
            // Only the line's serial loses leading zeros: "Det-temp_00123=..." matches serial
            // "123", but a serial passed as "0123" does not.
            temperatureLine = ll.FirstOrDefault(line => string.Compare(line.Split('=')[0].Substring(key.Length).TrimLeadingZeros(), moduleSerial, true) == 0) ?? ll.FirstOrDefault();
            if (temperatureLine == null)
            {
                return;
            }

            // Parses with the current culture's format but '.' as decimal separator and no group
            // separator, so "1.5" reads as 1.5 whatever the locale.
            System.Globalization.NumberFormatInfo nfi = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone();
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = string.Empty;

            int offset = key.Length;
            string[] tempparts = temperatureLine.Split(new[]
                                                           {
                                                               '='
                                                           });

            // The serial is checked again, so a fallback line for another serial is kept in
            // ConfigLine but not parsed, leaving IsAvailable false; a matching line without '='
            // throws when tempparts[1] is read.
            if (string.Compare(tempparts[0].Substring(offset, tempparts[0].Length - offset).TrimLeadingZeros(), moduleSerial, true) == 0)
            {
                string[] values = tempparts[1].Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                // Fewer than four values throws; values after the fourth are ignored.
                if (values.Length < 4)
                {
                    throw new ArgumentException("Temperature compensation: Not enough parameter.".Localize());
                }
                // Turns decimal commas into points, e.g. "0,25" into "0.25".
                if (correctIfPossible)
                {
                    for (int i = 0; i < values.Length; ++i)
                    {
                        values[i] = values[i].Replace(',', '.');
                    }
                }

                Eps0 = double.Parse(values[0], nfi);
                LambdaMax = double.Parse(values[1], nfi);
                LambdaLim = double.Parse(values[2], nfi);
                // Checked before A2Eg is parsed: LambdaMax 1000 with LambdaLim 900 throws with
                // Eps0, LambdaMax and LambdaLim already set and IsAvailable still false.
                if (LambdaLim <= LambdaMax)
                {
                    throw new ArgumentException("Temperature compensation: LambdaLim must be greater than LambdaMax.".Localize());
                }
                A2Eg = double.Parse(values[3], nfi);

                IsAvailable = true;
            }
        }
    }
}
