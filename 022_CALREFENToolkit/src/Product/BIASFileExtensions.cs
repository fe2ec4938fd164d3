/*
 * Converts evaluation descriptions to and from the INI layout of a .bias file. ToBiasIni writes
 * each numerical evaluation into a section named after its calculation, with keys made of the
 * evaluation's position and a field name. FromBiasIni parses those sections into new evaluations
 * and merges the ones that match an available output into the collection by result ID. It then
 * appends the rest. ExtractNames and the AddIniEntry overloads build and split the keys for both
 * directions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.IO.INI;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Product
{
    public static class BIASFileExtensions
    {
        /// <summary>
        /// Joins an index to a field name, as in "0_Slope"; ExtractNames splits on its own "_"
        /// literal, so the two must stay equal.
        /// </summary>
        private const string KeySeparator = "_";

        private const string Name = "Name";
        private const string Category = "Category";
        private const string Slope = "Slope";
        private const string Offset = "Offset";
        private const string Nominal = "Nominal";
        private const string MaxError = "MaxError";
        private const string MinError = "MinError";
        private const string MaxWarning = "MaxWarning";
        private const string MinWarning = "MinWarning";

        public static IniData ToBiasIni(this EvaluationDescriptionCollection evaluations)
        {
            var result = new IniData();

            var numerical = evaluations.OfType<NumericalEvaluationDescription>().ToArray();
            // The index counts over all numerical evaluations, not per section, so a section may
            // hold prefixes 0 and 3 only; the reader just needs prefixes unique within a section,
            // which a global counter gives.
            for (int i = 0; i < numerical.Length; i++)
            {
                var ev = numerical[i];
                // Labels and categories are added whatever their value, while the limits, slope
                // and offset are written only when finite.
                AddIniEntry(result, ev.Result.CalculationName, i + KeySeparator + Name, ev.Result.ResultLabel);
                AddIniEntry(result, ev.Result.CalculationName, i + KeySeparator + Category, ev.Result.ResultCategory);
                AddIniEntry(result, ev.Result.CalculationName, i + KeySeparator + Slope, ev.Slope);
                AddIniEntry(result, ev.Result.CalculationName, i + KeySeparator + Offset, ev.Offset);
                AddIniEntry(result, ev.Result.CalculationName, i + KeySeparator + MaxError, ev.MaxErrorValue);
                AddIniEntry(result, ev.Result.CalculationName, i + KeySeparator + MaxWarning, ev.MaxWarningValue);
                AddIniEntry(result, ev.Result.CalculationName, i + KeySeparator + Nominal, ev.NominalValue);
                AddIniEntry(result, ev.Result.CalculationName, i + KeySeparator + MinWarning, ev.MinWarningValue);
                AddIniEntry(result, ev.Result.CalculationName, i + KeySeparator + MinError, ev.MinErrorValue);
            }

            return result;
        }

        /// <summary>
        /// Evaluations already in the collection are never removed here: each one is either
        /// extended by a matching parsed entry or left alone.
        /// </summary>
        public static void FromBiasIni(this EvaluationDescriptionCollection evaluations, IniData ini, ResultDescription[] availableOutputs)
        {
            var evals = new List<NumericalEvaluationDescription>();

            // new format
            foreach (var section in ini.Sections)
            {
                if (String.IsNullOrWhiteSpace(section.SectionName))
                    continue;

                // For keys "0_Name", "0_Slope" and "1_Name" this yields "0" and "1", so each
                // becomes one evaluation.
                var names = ExtractNames(section.Keys.Select(x => x.KeyName).ToArray());
                foreach (var name in names)
                {
                    var nominal = section[name + KeySeparator + Nominal];
                    var minErr = section[name + KeySeparator + MinError];
                    var minWarn = section[name + KeySeparator + MinWarning];
                    var maxWarn = section[name + KeySeparator + MaxWarning];
                    var maxErr = section[name + KeySeparator + MaxError];

                    var slope = section[name + KeySeparator + Slope];
                    var offset = section[name + KeySeparator + Offset];

                    var category = section.SectionName;
                    var evCategory = section[name + KeySeparator + Category];
                    var evName = section[name + KeySeparator + Name];

                    var e = new NumericalEvaluationDescription
                    {
                        MaxErrorValue = maxErr.ToDouble(double.NaN),
                        MinErrorValue = minErr.ToDouble(double.NaN),
                        MaxWarningValue = maxWarn.ToDouble(double.NaN),
                        MinWarningValue = minWarn.ToDouble(double.NaN),
                        NominalValue = nominal.ToDouble(double.NaN),

                        Offset = offset.ToDouble(0),
                        Slope = slope.ToDouble(1),

                        Result = new ResultDescription(Guid.NewGuid(), evName ?? name, evCategory ?? String.Empty, category)
                        {
                            ResultType = Math.Calculation.ResultType.LoadLabel
                        }
                    };

                    evals.Add(e);
                }
            }

            // process the old data, map whatever can be mapped :)
            foreach (var result in availableOutputs)
            {
                // An output is paired with parsed entries on calculation name and label; the
                // category only decides when more than one candidate is left.
                var matchedBiasEvals = evals
                    .Where(x => x.Result.CalculationName.Equals(result.CalculationName) && x.Result.ResultLabel.Equals(result.ResultLabel))
                    .ToArray();

                if (!matchedBiasEvals.Any())
                    continue;

                // With candidates of categories "A" and "B" and an output of category "B", the
                // second is taken; if no category matches, the output is skipped.
                NumericalEvaluationDescription matchedBiasEval = matchedBiasEvals.Length == 1 ? matchedBiasEvals[0] :
                    matchedBiasEvals.FirstOrDefault(x => x.Result.ResultCategory.Equals(result.ResultCategory));

                if (matchedBiasEval == null)
                    continue;

                // The match into the collection goes by result ID, which the parsed entries cannot
                // supply since each got a new Guid.
                var existingEval = evaluations.OfType<NumericalEvaluationDescription>().FirstOrDefault(x => x.Result.ResultID.Equals(result.ResultID));
                if (existingEval == null)
                {
                    // The parsed entry takes a clone of the output's description in place of the
                    // one built from the file.
                    matchedBiasEval.Result = result.Clone();
                    evaluations.Add(matchedBiasEval);
                }
                else
                {
                    existingEval.Extend(matchedBiasEval);
                }

                // Removing the used entry keeps it from matching a later output and from being
                // appended again below.
                evals.Remove(matchedBiasEval);
            }

            // add all remaining as new outputs
            foreach (var bias in evals)
            {
                evaluations.Add(bias);
            }
        }


        /// <summary>
        /// Extracts all possible names from the keys parameter, which is an array of keys from the .bias file, example:
        /// 
        /// 0_Name=, 0_Category=, 0_Slope=, 0_Nominal=, .. 1_Name=, 1_Category=, 1_Slope=, 1_Nominal=
        ///
        /// Returns an array of strings with possible names (numbered keys)
        /// 
        /// </summary>
        /// <param name="keys">The keys array</param>
        /// <returns>An array of strings with possible names</returns>
        private static string[] ExtractNames(string[] keys)
        {
            var names = new List<string>();

            foreach (var key in keys)
            {
                const string underscore = "_";
                // The last underscore is used, so "3_MaxError" yields "3"; keys with no underscore
                // are ignored, first-seen order is kept and duplicates dropped.
                var indexOfUnderscore = key.LastIndexOf(underscore, StringComparison.InvariantCulture);
                if (indexOfUnderscore == -1)
                    continue;

                var name = key.Substring(0, indexOfUnderscore);
                if (!names.Contains(name))
                    names.Add(name);
            }

            return names.ToArray();
        }

        private static void AddIniEntry(IniData ini, string category, string key, double value)
        {
            if (Double.IsNaN(value) || Double.IsInfinity(value) || Double.IsNegativeInfinity(value) || Double.IsPositiveInfinity(value))
                return;

            ini.Sections.AddSection(category);
            ini[category].AddKey(key, value.ToString(CultureInfo.InvariantCulture));
        }

        private static void AddIniEntry(IniData ini, string category, string key, string value)
        {
            // Unlike the double overload, strings are added whatever their value.
            ini.Sections.AddSection(category);
            ini[category].AddKey(key, value);
        }
    }
}
