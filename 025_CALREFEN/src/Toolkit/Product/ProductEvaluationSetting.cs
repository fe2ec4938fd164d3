/*
 * Stores a product's evaluation descriptions and converts them to and from a sectioned INI layout.
 * ProductEvaluationSetting wraps an EvaluationDescriptionCollection, which can also be looked up
 * by result ID. ToBiasIni writes only the numerical evaluations. It uses one section per
 * calculation name, and each key is prefixed with the evaluation's position in that filtered list.
 * FromBiasIni reads every non-blank section back into numerical evaluations and pairs them with
 * the available result descriptions by calculation name and label, using category to break ties.
 * It then merges or adds each pair and appends the unpaired evaluations at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Math.Calculation;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;
using CALREFEN.IO.INI;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    [ReflectionKnownType(Common.Reflection.ReflectionScope.Global)]
    public class ProductEvaluationSetting : ProductPart
    {
        /// <summary>
        /// Starts with an empty collection rather than null.
        /// </summary>
        public ProductEvaluationSetting()
        {
            EvaluationDescriptions = new EvaluationDescriptionCollection();
        }

        /// <summary>
        /// Seeds the collection from the given descriptions through the ComponentCollection
        /// constructor.
        /// </summary>
        public ProductEvaluationSetting(IEnumerable<EvaluationDescription> calculationDescriptions)
        {
            EvaluationDescriptions = new EvaluationDescriptionCollection(calculationDescriptions);
        }

        /// <summary>
        /// Serialized as one EvaluationDescriptions XML array with an EvaluationDescription element
        /// per item.
        /// </summary>
        [XmlArray("EvaluationDescriptions")]
        [XmlArrayItem("EvaluationDescription")]
        [DataMember]
        public EvaluationDescriptionCollection EvaluationDescriptions { get; set; }
    }

    public class EvaluationDescriptionCollection : ComponentCollection<EvaluationDescription>
    {
        public EvaluationDescriptionCollection()
        {

        }

        public EvaluationDescriptionCollection(IEnumerable<EvaluationDescription> calculationDescriptions)
            : base(calculationDescriptions)
        {

        }

        /// <summary>
        /// Returns the first description whose Result.ResultID equals the given GUID, or null when
        /// none does; every item must have a non-null Result for the search to run.
        /// </summary>
        public EvaluationDescription this[Guid resultID]
        {
            get { return this.FirstOrDefault(description => description.Result.ResultID.Equals(resultID)); }
        }
    }

    #region BIAS File Handling
    public static class BIASFileExtensions
    {
        #region Private Constants
        /// <summary>
        /// Joins a numeric or textual prefix to a field name, e.g. "0" and Slope give "0_Slope".
        /// </summary>
        private const string KeySeparator = "_";
        /// <summary>
        /// Field suffixes of the INI keys; each key is prefix, separator, then one of these.
        /// </summary>
        private const string Name = "Name";
        private const string Category = "Category";
        private const string Slope = "Slope";
        private const string Offset = "Offset";
        private const string Nominal = "Nominal";
        private const string MaxError = "MaxError";
        private const string MinError = "MinError";
        private const string MaxWarning = "MaxWarning";
        private const string MinWarning = "MinWarning";
        #endregion

        #region Public Methods

        /// <summary>
        /// With items [numerical A, non-numerical B, numerical C], only A and C are written, as
        /// "0_..." and "1_..." keys, so C gets index 1 although it is third. The numbering runs
        /// across all sections, so the second calculation's keys may start at "1_" rather than
        /// "0_".
        /// </summary>
        public static IniData ToBiasIni(this EvaluationDescriptionCollection evaluations)
        {
            var ini = new IniData();
            var validEvaluations = evaluations.OfType<NumericalEvaluationDescription>().ToArray();
            for (int i = 0; i < validEvaluations.Length; i++)
            {
                var evaluation = validEvaluations[i];
                AddIniEntry(ini, evaluation.Result.CalculationName, i + KeySeparator + Name, evaluation.Result.ResultLabel);
                AddIniEntry(ini, evaluation.Result.CalculationName, i + KeySeparator + Category, evaluation.Result.ResultCategory);
                // Slope, offset and the five limits go through the double overload, so NaN or
                // infinite values produce no key.
                AddIniEntry(ini, evaluation.Result.CalculationName, i + KeySeparator + Slope, evaluation.Slope);
                AddIniEntry(ini, evaluation.Result.CalculationName, i + KeySeparator + Offset, evaluation.Offset);
                AddIniEntry(ini, evaluation.Result.CalculationName, i + KeySeparator + MaxError, evaluation.MaxErrorValue);
                AddIniEntry(ini, evaluation.Result.CalculationName, i + KeySeparator + MaxWarning, evaluation.MaxWarningValue);
                AddIniEntry(ini, evaluation.Result.CalculationName, i + KeySeparator + Nominal, evaluation.NominalValue);
                AddIniEntry(ini, evaluation.Result.CalculationName, i + KeySeparator + MinWarning, evaluation.MinWarningValue);
                AddIniEntry(ini, evaluation.Result.CalculationName, i + KeySeparator + MinError, evaluation.MinErrorValue);
            }

            return ini;
        }

        /// <summary>
        /// Only adds to the collection and never clears it. Missing or unreadable values are read
        /// with NaN as the fallback for the limits, 0 for Offset and 1 for Slope.
        /// </summary>
        public static void FromBiasIni(this EvaluationDescriptionCollection evaluations, IniData ini, ResultDescription[] availableOutputs)
        {
            var loadedValidEvaluations = new List<NumericalEvaluationDescription>();
            foreach (var section in ini.Sections)
            {
                // The section name becomes the evaluation's calculation name, so unnamed sections
                // are skipped.
                if (string.IsNullOrWhiteSpace(section.SectionName))
                    continue;

                // Keys "0_Name", "0_Slope" and "1_Name" yield the prefixes "0" and "1", each
                // becoming one evaluation.
                foreach (var id in ExtractNames(section.Keys.Select(x => x.KeyName).ToArray()))
                {
                    var result = new NumericalEvaluationDescription
                    {
                        MaxErrorValue = section[id + KeySeparator + MaxError].ToDouble(double.NaN),
                        MinErrorValue = section[id + KeySeparator + MinError].ToDouble(double.NaN),
                        MaxWarningValue = section[id + KeySeparator + MaxWarning].ToDouble(double.NaN),
                        MinWarningValue = section[id + KeySeparator + MinWarning].ToDouble(double.NaN),
                        NominalValue = section[id + KeySeparator + Nominal].ToDouble(double.NaN),
                        Offset = section[id + KeySeparator + Offset].ToDouble(0.0),
                        Slope = section[id + KeySeparator + Slope].ToDouble(1.0)
                    };

                    var category = section.SectionName;
                    var resultCategory = section[id + KeySeparator + Category];
                    var resultLabel = section[id + KeySeparator + Name];
                    // A missing Name key falls back to the prefix as label, and a missing Category
                    // to an empty string. The generated GUID survives only for entries that stay
                    // unmatched.
                    result.Result = new ResultDescription(Guid.NewGuid(), resultLabel ?? id, resultCategory ?? string.Empty, category) { ResultType = ResultType.Numerical };

                    loadedValidEvaluations.Add(result);
                }
            }

            // If two loaded entries share calculation "X" and label "Force" with categories "A"
            // and "B", an output in category "B" takes the second. A single candidate is taken
            // regardless of category. Several candidates with no category match leave the output
            // unpaired.
            foreach (var result in availableOutputs)
            {
                var entries = loadedValidEvaluations.Where(x => x.Result.CalculationName.Equals(result.CalculationName) && x.Result.ResultLabel.Equals(result.ResultLabel)).ToArray();
                if (entries.Length == 0)
                    continue;

                var evaluation = entries.Length == 1 ? entries[0] : entries.FirstOrDefault(x => x.Result.ResultCategory.Equals(result.ResultCategory));
                if (evaluation == null)
                    continue;

                // Looks up an existing numerical entry by the output's ResultID. When one exists,
                // the loaded values are merged into it through Extend, and the loaded object
                // itself is not added.
                var existingEntry = evaluations.OfType<NumericalEvaluationDescription>().FirstOrDefault(x => x.Result.ResultID.Equals(result.ResultID));
                if (existingEntry == null)
                {
                    // Replaces the generated description with a clone of the matched output's
                    // description before adding.
                    evaluation.Result = result.Clone();
                    evaluations.Add(evaluation);
                }
                else
                {
                    existingEntry.Extend(evaluation);
                }
                // Removing the matched entry stops it from pairing with a later output and from
                // being appended below.
                loadedValidEvaluations.Remove(evaluation);
            }

            // Add all entries which did not match any of the available outputs
            foreach (var invalidEvaluation in loadedValidEvaluations)
            {
                // These keep the generated GUID and the label, category and section name read from
                // the file.
                evaluations.Add(invalidEvaluation);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Takes the text before the last separator, so "a_b_Slope" gives "a_b". Keys without a
        /// separator are ignored, and duplicates are dropped while keeping first-seen order.
        /// </summary>
        private static string[] ExtractNames(string[] keys)
        {
            var names = new List<string>();
            foreach (var key in keys)
            {
                var index = key.LastIndexOf(KeySeparator, StringComparison.InvariantCulture);
                if (index == -1)
                    continue;

                var name = key.Substring(0, index);
                if (!names.Contains(name))
                    names.Add(name);
            }

            return names.ToArray();
        }

        /// <summary>
        /// Skipping NaN and infinities leaves unset limits out of the file, so reading falls back
        /// to the defaults. Invariant culture keeps "1.5" from becoming "1,5".
        /// </summary>
        private static void AddIniEntry(IniData ini, string category, string key, double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || double.IsNegativeInfinity(value) || double.IsPositiveInfinity(value))
                return;

            ini.Sections.AddSection(category);
            ini[category].AddKey(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Unlike the double overload, it writes the value without any filtering.
        /// </summary>
        private static void AddIniEntry(IniData ini, string category, string key, string value)
        {
            ini.Sections.AddSection(category);
            ini[category].AddKey(key, value);
        }
        #endregion
    }
    #endregion
}
