/*
 * Represents one result in a graph of results, linked to other nodes through direct input, output
 * and sibling lists that the constructor creates empty and this class never fills itself. Two
 * recursive walks, AggregateInputs and AggregateOutputs, reach every upstream or downstream node.
 * Root-input lookup and the circular-dependency check build on those walks, and so do the naming
 * helpers: sequence name, category label and the localized display names. ToData and the data
 * constructor convert the scalar fields to and from ResultGraphNodeData, and ShallowClone copies
 * them into another graph with no links.
 */
using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Data;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Globalization;

namespace CALREFEN.Toolkit.Model
{
    public class ResultGraphNode
    {
        public ResultGraph Graph { get; }
        public ResultDescription Result { get; }
        public EvaluationDescription EvaluationDescription { get; }
        public int Index { get; }
        public bool IsEnabled { get; set; }
        public int CalculationIndex { get; }
        public string CalculationType { get; }

        /// <summary>
        /// Root status comes from the description's own Inputs list, null or empty, and not from
        /// the DirectInputs links.
        /// </summary>
        public bool IsRoot => Result.Inputs == null || Result.Inputs.Count == 0;
        /// <summary>
        /// Exact type match, so an instance of any subclass of ResultDescription yields false.
        /// </summary>
        public bool IsOutput => Result.GetType() == typeof(ResultDescription);
        public bool IsConstant => Result.GetType() == typeof(ConstantResultDescription);
        public bool IsDatabaseImport => Result.ResultSourceType == ResultSourceType.DatabaseImport;
        public bool IsSignal => Result.ResultSourceType == ResultSourceType.Signal;
        public List<ResultGraphNode> DirectInputs { get; }
        /// <summary>
        /// Compares only the counts, and Result.Inputs must not be null here.
        /// </summary>
        public bool DirectInputsAreConsistentWithResultDescription =>
            DirectInputs.Count == Result.Inputs.Count;
        /// <summary>
        /// True when some node lies both upstream and downstream, for example A feeding B which
        /// feeds A. Both full walks run on every read.
        /// </summary>
        public bool IsInCircularDependency =>
            AggregateInputs().Intersect(AggregateOutputs()).Any();
        public List<ResultGraphNode> DirectOutputs { get; }
        public List<ResultGraphNode> Siblings { get; }
        public object Data { get; set; }
        internal int Mark { get; set; }

        /// <summary>
        /// Non-root nodes get an empty name. For roots it is the localized category text before the
        /// last " - ", e.g. "Line A - Width" gives "Line A". A missing separator (-1) or one at
        /// position 0 also gives empty.
        /// </summary>
        public string SequenceName
        {
            get
            {
                if (!IsRoot)
                {
                    return string.Empty;
                }


                var label = new LazyLocalizationString(Result.ResultCategory).ToString();
                var endIndex = label.LastIndexOf(" - ", StringComparison.CurrentCulture);
                return endIndex <= 0
                    ? string.Empty
                    : label.Substring(0, endIndex);
            }
        }

        /// <summary>
        /// Does this aggregated result get produced by multiple sequences?
        /// </summary>
        public bool HasOneProducingSequence
        {
            get
            {
                // ReSharper disable once ImpureMethodCallOnReadonlyValueField
                var producingSequenceNames = GetRootInputs(true)
                    .Where(x => !x.IsConstant)  // A constant doesn't have a measurement unit
                    .Select(x => x.SequenceName)
                    .Distinct()
                    .ToList();
                // True when at most one distinct sequence name remains and none is empty. If every
                // root input is a constant the list is empty and the result is true.
                return producingSequenceNames.Count <= 1 && !producingSequenceNames.Any(string.IsNullOrEmpty);
            }
        }

        public string ProcessControllerName
        {
            get
            {
                // Only a calculation type of exactly "Measurement" (case-sensitive) exposes the
                // calculation name as controller name.
                return CalculationType == "Measurement" ? Result.CalculationName : string.Empty;
            }
        }

        public string MeasurementUnitName
        {
            get
            {
                // Only a root of exact ResultDescription type that is not a database import yields
                // its category as unit name.
                return IsRoot && IsOutput && !IsDatabaseImport
                    ? Result.ResultCategory
                    : string.Empty;
            }
        }

        /// <summary>
        /// Adds direct inputs and then traces the inputs transitively.
        /// </summary>
        public HashSet<ResultGraphNode> AggregateInputs(HashSet<ResultGraphNode> aggregation = null)
        {
            // One set is passed down the whole recursion. Add returns false on a node already
            // seen, so cycles stop and each node is expanded once. The start node itself appears
            // only if it lies on a cycle.
            if (aggregation == null)
            {
                aggregation = new HashSet<ResultGraphNode>();
            }

            foreach (var input in DirectInputs)
            {
                if (aggregation.Add(input))
                {
                    input.AggregateInputs(aggregation);
                }
            }

            return aggregation;
        }

        public List<ResultGraphNode> GetRootInputs(bool returnSelfIfRoot)
        {
            // A non-root gets every transitive input that is a root, ordered by Index. A root has
            // nothing upstream by definition, so the flag decides between itself and an empty
            // list.
            return !IsRoot
                ? AggregateInputs().Where(x => x.IsRoot).OrderBy(x => x.Index).ToList()
                : returnSelfIfRoot ? new List<ResultGraphNode> { this } : new List<ResultGraphNode>();
        }

        /// <summary>
        /// Mirror of AggregateInputs over DirectOutputs, with the same shared-set cycle protection.
        /// </summary>
        public HashSet<ResultGraphNode> AggregateOutputs(HashSet<ResultGraphNode> aggregation = null)
        {
            if (aggregation == null)
            {
                aggregation = new HashSet<ResultGraphNode>();
            }

            foreach (var output in DirectOutputs)
            {
                if (aggregation.Add(output))
                {
                    output.AggregateOutputs(aggregation);
                }
            }

            return aggregation;
        }

        /// <summary>
        /// If this is a histogram, returns the annotating results to be displayed as part of it.
        /// </summary>
        public List<ResultGraphNode> GetAnnotatingResults()
        {
            // Any result type other than Histogram returns this empty list.
            var annotating = new List<ResultGraphNode>();
            if (Result.ResultType == ResultType.Histogram)
            {
                // Sibling that is annotating this as marker container.
                foreach (var node in Siblings
                    .Where(x => x.IsEnabled)
                    .OrderBy(x => x.Index))
                {
                    // Only scalar extended info is considered; other info types or null are
                    // skipped by the cast.
                    var info = node.Result.ResultTypeExtendedInfo as ResultTypeScalarExtendedInfo;
                    if (info != null)
                    {
                        if (info.SpectrumAnnotation.HasFlag(SpectrumAnnotationFlags.PeakModelMarkerList))
                        {
                            // A node naming no spectrum annotates every histogram it is linked to;
                            // otherwise its AnnotatedSpectrum must equal this label exactly.
                            if (string.IsNullOrEmpty(info.AnnotatedSpectrum)
                                || info.AnnotatedSpectrum == Result.ResultLabel)
                            {
                                annotating.Add(node);
                            }
                        }
                    }
                }

                // Input that is annotating this as marker container.
                foreach (var node in DirectOutputs.Where(x => x.IsEnabled))
                {
                    // Enabled downstream consumers are taken in list order after the index-ordered
                    // siblings, and they need the limiting flag rather than the marker-list flag.
                    var info = node.Result.ResultTypeExtendedInfo as ResultTypeScalarExtendedInfo;
                    if (info != null)
                    {
                        if (info.SpectrumAnnotation.HasFlag(
                            SpectrumAnnotationFlags.AnnotationToPeakModelIsLimitedTo))
                        {
                            if (string.IsNullOrEmpty(info.AnnotatedSpectrum)
                                || info.AnnotatedSpectrum == Result.ResultLabel)
                            {
                                annotating.Add(node);
                            }
                        }
                    }
                }
            }

            return annotating;
        }

        public LazyLocalizationString GetLocalizableResultNameWithRootInputs(bool useUnitLabel = true)
        {
            var resultName = Result.GetResultName();
            var unitString = Result.UnitLabel;
            // Example: name "Width", unit "mm", roots "Line A" and "Line B" give "Width [mm] /
            // Line A, Line B". A false useUnitLabel or an empty unit drops the bracket.
            var rootInputs = GetRootInputs(false);
            if (rootInputs.Any())
            {
                var categories = rootInputs.Select(x => (object)new LazyLocalizationString(x.Result.GetResultName()).LocalizedValue).JoinToLocalizableText(", ");
                return !string.IsNullOrEmpty(unitString) && useUnitLabel
                    ? new LazyLocalizationString(new LocalizableText(false, "{0} [{1}] / {2}", new object[] { new LazyLocalizationString(resultName).LocalizedValue, unitString, categories }))
                    : new LazyLocalizationString(new LocalizableText(false, "{0} / {1}", new object[] { new LazyLocalizationString(resultName).LocalizedValue, categories }));
            }

            // With no root inputs only the name remains, plus the unit bracket when present and
            // wanted.
            return !string.IsNullOrEmpty(unitString) && useUnitLabel
                 ? new LazyLocalizationString(new LocalizableText(false, "{0} [{1}]", new object[] { new LazyLocalizationString(resultName).LocalizedValue, unitString }))
                 : new LazyLocalizationString(resultName);
        }

        /// <summary>
        /// Histogram and trend results never get the category suffix. Other results append it
        /// unless its localized value is null.
        /// </summary>
        public LazyLocalizationString GetLocalizableResultNameWithPelbeVelCategory(bool useUnitLabel = true)
        {
            var resultName = Result.GetResultName();
            var unitString = Result.UnitLabel;
            var processName = GetLocalizablePelbeVelCategory().LocalizedValue;
            if (Result.ResultType == ResultType.Histogram || Result.ResultType == ResultType.Trend)
            {
                return !string.IsNullOrEmpty(unitString) && useUnitLabel
                    ? new LazyLocalizationString(new LocalizableText(false, "{0} [{1}]", new object[] { new LazyLocalizationString(resultName).LocalizedValue, unitString }))
                    : new LazyLocalizationString(new LocalizableText(false, "{0}", new object[] { new LazyLocalizationString(resultName).LocalizedValue }));
            }
            else
            {
                if (processName == null)
                {
                    return !string.IsNullOrEmpty(unitString) && useUnitLabel
                        ? new LazyLocalizationString(new LocalizableText(false, "{0} [{1}]", new object[] { new LazyLocalizationString(resultName).LocalizedValue, unitString }))
                        : new LazyLocalizationString(new LocalizableText(false, "{0}", new object[] { new LazyLocalizationString(resultName).LocalizedValue }));
                }
                else
                {
                    return !string.IsNullOrEmpty(unitString) && useUnitLabel
                        ? new LazyLocalizationString(new LocalizableText(false, "{0} [{1}] / {2}", new object[] { new LazyLocalizationString(resultName).LocalizedValue, unitString, processName }))
                        : new LazyLocalizationString(new LocalizableText(false, "{0} / {1}", new object[] { new LazyLocalizationString(resultName).LocalizedValue, processName }));
                }
            }
        }

        public LazyLocalizationString GetLocalizablePelbeVelCategory()
        {
            // Database imports use the calculation name alone, or "calculation / category" when a
            // category is set.
            if (IsDatabaseImport)
            {
                return string.IsNullOrEmpty(Result.ResultCategory)
                    ? new LazyLocalizationString(Result.CalculationName)
                    : new LazyLocalizationString(new LocalizableText(false, "{0} / {1}", new object[] { Result.CalculationName, Result.ResultCategory }).Encode());
            }
            // For clusters, we're only interested in that of the result that feeds into the cluster and not the cluster result itself.
            var erd = Result;
            var rdus = DirectInputs;
            // For ClusterByTag, decisions below use the first input's result and inputs.
            // GetRootInputs, MeasurementUnitName and the histogram fallback name still read this
            // node.
            if (CalculationType == "ClusterByTag" && DirectInputs.Any())
            {
                erd = DirectInputs.First().Result;
                rdus = DirectInputs.First().DirectInputs;
            }

            if (erd.ResultType == ResultType.Histogram || erd.ResultType == ResultType.Trend)
            {
                // Each root supplies its controller name when it is a Measurement, else its
                // calculation name. Exactly one distinct name is used as is. Roots from "P1" and
                // "P2" fall back to this node's calculation name.
                var names = GetRootInputs(true)
                    .Select(x => !string.IsNullOrEmpty(x.ProcessControllerName) ? x.ProcessControllerName : x.Result.CalculationName)
                    .Distinct()
                    .ToList();
                return new LazyLocalizationString(names.Count != 1 ? Result.CalculationName : names.First());
            }
            else
            {
                // One direct input gives that input's result name. Zero inputs with a unit name
                // give the unit name. Anything else gives the calculation name (the second test
                // can only pass at zero, because the first caught one).
                return new LazyLocalizationString(
                    rdus.Count == 1 ? rdus.First().Result.GetResultName()
                    : rdus.Count <= 1 && !string.IsNullOrEmpty(MeasurementUnitName) ? MeasurementUnitName
                    : erd.CalculationName);
            }
        }

        public string GetLocalizedPelbeVelCategory(CultureInfo culture)
        {
            // Encoded localizable texts are resolved for the given culture; plain strings are
            // returned unchanged.
            var encodedCategory = GetLocalizablePelbeVelCategory().LocalizationString;
            return !encodedCategory.IsEncodedLocalizableText() ? encodedCategory : encodedCategory.LocalizeSpecific(culture);
        }
        /// <summary>
        /// Link lists start empty; calculationIndex defaults to -1 and calculationType to null.
        /// </summary>
        public ResultGraphNode(ResultGraph graph, ResultDescription result, int index, bool isEnabled = true,
            string calculationType = null, int calculationIndex = -1, EvaluationDescription evaluationDescription = null)
        {
            Graph = graph;
            Result = result;
            EvaluationDescription = evaluationDescription;
            Index = index;
            IsEnabled = isEnabled;
            CalculationType = calculationType;
            CalculationIndex = calculationIndex;
            DirectInputs = new List<ResultGraphNode>();
            DirectOutputs = new List<ResultGraphNode>();
            Siblings = new List<ResultGraphNode>();
        }

        public override string ToString()
        {
            // Uses the invariant culture so the diagnostic text does not vary with the user's
            // language.
            return string.Format("{0}, ID = {1}, GlobalID = {2}", Result.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / "), Result.ResultID, Result.GlobalResultId);
        }

        /// <summary>
        /// The result and evaluation references are shared. Links, Data and Mark are not copied, so
        /// the clone must be relinked in the new graph.
        /// </summary>
        public ResultGraphNode ShallowClone(ResultGraph resultGraph)
        {
            return new ResultGraphNode(resultGraph, Result, Index, IsEnabled, CalculationType, CalculationIndex, EvaluationDescription);
        }

        public ResultGraphNode(ResultGraphNodeData data, ResultGraph graph)
           : this(graph, data.Result, data.Index, data.IsEnabled, data.CalculationType, data.CalculationIndex,
               data.EvaluationDescription)
        {
        }

        /// <summary>
        /// Only scalar fields are stored; Graph, the three link lists and Data are left out and
        /// must be rebuilt after loading.
        /// </summary>
        public ResultGraphNodeData ToData()
        {
            return new ResultGraphNodeData
            {
                Result = Result,
                EvaluationDescription = EvaluationDescription,
                Index = Index,
                IsEnabled = IsEnabled,
                CalculationIndex = CalculationIndex,
                CalculationType = CalculationType
            };
        }
    }
}
