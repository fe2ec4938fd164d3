/*
 * Represents one result in a result graph, with links to the results it reads (inputs), the
 * results that read it (outputs) and results of the same transition (siblings). Navigation helpers
 * collect all upstream or downstream nodes into a shared HashSet, which also stops cycles. Root
 * inputs, sequence membership and circular dependency are derived from those sets. Several methods
 * build lazily localized display names from the result's label and unit label, plus either its
 * root inputs or a derived category. A node's own values can be copied to a ResultGraphNodeData
 * and back, or shallow cloned into another graph; in both cases links, Data and Mark are not
 * carried over.
 */
namespace CALREFEN.Toolkit.Model
{
    #region Using Directives

    using CALREFEN.Babel;
    using CALREFEN.Common.Extensions;
    using CALREFEN.Math.Calculation;
    using CALREFEN.Toolkit.Data;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    #endregion

    /// <summary>
    /// Channel in a result graph with its results and sub-results.
    /// </summary>
    public class ResultGraphNode
    {
        public ResultGraph Graph { get; }

        public ResultDescription Result { get; }

        public int Index { get; }

        public bool IsEnabled { get; set; }

        public int CalculationIndex { get; }

        public string CalculationType { get; }

        public bool IsRoot // Root results are measurement results and process logic input.
        {
            // A null or empty Inputs list makes a node a root.
            get { return this.Result.Inputs == null || this.Result.Inputs.Count == 0; }
        }

        public bool IsOutput
        {
            // Exact type test: an instance of any subclass of ResultDescription does not count as
            // an output.
            get { return this.Result.GetType() == typeof(ResultDescription); }
        }

        public bool IsConstant
        {
            get { return this.Result.GetType() == typeof(ConstantResultDescription); }
        }

        public List<ResultGraphNode> DirectInputs { get; }

        public bool DirectInputsAreConsistentWithResultDescription
        {
            // Compares only the counts, not which nodes are linked.
            get { return this.DirectInputs.Count == this.Result.Inputs.Count; }
        }

        public bool IsInCircularDependency
        {
            get
            {
                // In a cycle A → B → A, both A's upstream set and its downstream set contain A and
                // B, so the intersection is non-empty. Without a cycle, no node can be both above
                // and below this one.
                var allInputsUpTheGraph = this.AggregateInputs();
                var allOutputsDownTheGraph = this.AggregateOutputs();

                return allInputsUpTheGraph
                    .Intersect(allOutputsDownTheGraph)
                    .Any();
            }
        }

        public List<ResultGraphNode> DirectOutputs { get; }

        /// <summary>
        /// Gets a collection of results which belong to the same transition. They are children of each parent.
        /// </summary>
        public List<ResultGraphNode> Siblings { get; }

        /// <summary>
        /// Gets a user bound object.
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Gets auxiliary info to avoid double processing when iterating through the graph.
        /// </summary>
        internal int Mark { get; set; }

        public string SequenceName
        {
            get
            {
                if (!this.IsRoot)
                {
                    return string.Empty;
                }

                // Only roots have a sequence name. The localized category is cut at its last " -
                // ": "Seq1 - Unit A" gives "Seq1". No separator, or a separator at the very start,
                // gives an empty string.
                var hint = new LazyLocalizationString(this.Result.ResultCategory).ToString();
                var separatorIndex = hint.LastIndexOf(" - ", StringComparison.CurrentCulture);
                return separatorIndex <= 0 ? string.Empty : hint.Substring(0, separatorIndex);
            }
        }

        public bool HasOneProducingSequence
        {
            get
            {
                // A root node checks itself, and constants are ignored. Names "S1" and "S1" give
                // true; "S1" and "S2", or any empty name, give false. With no non-constant roots
                // the list is empty and the result is true.
                var sequences = this.GetRootInputs(true)
                    .Where(x => !x.IsConstant)
                    .Select(x => x.SequenceName)
                    .Distinct()
                    .ToList();

                return sequences.Count <= 1 && !sequences.Any(string.IsNullOrEmpty);
            }
        }

        public string ProcessControllerName
        {
            get
            {
                // Only root outputs name a process controller (their CalculationName) and a
                // measurement unit (their ResultCategory). Every other node gets an empty string.
                return this.IsRoot && this.IsOutput ? this.Result.CalculationName : string.Empty;
            }
        }

        public string MeasurementUnitName
        {
            get
            {
                return this.IsRoot && this.IsOutput ? this.Result.ResultCategory : string.Empty;
            }
        }

        /// <summary>
        /// Collects every upstream node, transitively. Add returns false for a node already in the
        /// set, so each node is expanded only once and cycles terminate. The node itself is
        /// included only when it lies on a cycle.
        /// </summary>
        public HashSet<ResultGraphNode> AggregateInputs(HashSet<ResultGraphNode> aggregation = null)
        {
            if (aggregation == null)
            {
                aggregation = new HashSet<ResultGraphNode>();
            }
            foreach (var input in this.DirectInputs)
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
            // A non-root node returns every upstream root, ordered by Index. A root node returns
            // itself or an empty list, depending on the argument.
            return !this.IsRoot
                ? this.AggregateInputs().Where(x => x.IsRoot).OrderBy(x => x.Index).ToList()
                : (returnSelfIfRoot ? new List<ResultGraphNode> {this} : new List<ResultGraphNode>());
        }

        public HashSet<ResultGraphNode> AggregateOutputs(HashSet<ResultGraphNode> aggregation = null)
        {
            if (aggregation == null)
            {
                aggregation = new HashSet<ResultGraphNode>();
            }
            foreach (var output in this.DirectOutputs)
            {
                if (aggregation.Add(output))
                {
                    output.AggregateOutputs(aggregation);
                }
            }
            return aggregation;
        }

        public List<ResultGraphNode> GetAnnotatingResults()
        {
            var annotations = new List<ResultGraphNode>();

            // Only Matrix results gather annotations; HiMatrix and all other types return an empty
            // list.
            if (this.Result.ResultType == ResultType.Matrix)
            {
                // Annotations may also be triggered by other graph siblings.
                foreach (var sibling in this.Siblings.Where(x => x.IsEnabled).OrderBy(x => x.Index))
                {
                    var ti = sibling.Result.ResultTypeExtendedInfo as ResultTypeScalarExtendedInfo;
                    if (ti == null)
                    {
                        continue;
                    }
                    // A sibling annotates this matrix if it has scalar extended info with the
                    // self-label flag set. Its target spectrum must also be empty or equal to this
                    // result's label.
                    if (!ti.SpectrumAnnotation.HasFlag(SpectrumAnnotationFlags.UseSelfTransitionLabelAsPrefix))
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(ti.AnnotatedSpectrum) || ti.AnnotatedSpectrum == this.Result.ResultLabel)
                    {
                        annotations.Add(sibling);
                    }
                }

                // Annotations may also be triggered by direct outputs.
                foreach (var output in this.DirectOutputs.Where(x => x.IsEnabled))
                {
                    var ti = output.Result.ResultTypeExtendedInfo as ResultTypeScalarExtendedInfo;
                    if (ti == null)
                    {
                        continue;
                    }
                    // Direct outputs use the same test but with the dependency-label flag. They
                    // are kept in DirectOutputs order rather than sorted by Index.
                    if (!ti.SpectrumAnnotation.HasFlag(SpectrumAnnotationFlags.UseDependencyTransitionLabelAsPrefix))
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(ti.AnnotatedSpectrum) || ti.AnnotatedSpectrum == this.Result.ResultLabel)
                    {
                        annotations.Add(output);
                    }
                }
            }

            return annotations;
        }

        public LazyLocalizationString GetLocalizableResultNameWithRootInputs(bool useUnitLabel = true)
        {
            var transitionLabel = this.Result.GetResultName();
            var unitLabel = this.Result.UnitLabel;
            // Root nodes have no root inputs here, so they get only "name [unit]" or the bare
            // name.
            var rootInputs = this.GetRootInputs(false);
            if (rootInputs.Any())
            {
                var rootInputTransitionLabels = rootInputs
                    .Select(node => (object)new LazyLocalizationString(node.Result.GetResultName()).LocalizedValue);

                var joined = rootInputTransitionLabels.JoinToLocalizableText(", ");
                // For example, name "Ratio", unit "%" and roots "A" and "B" give "Ratio [%] / A,
                // B". With no unit, or with useUnitLabel false, the result is "Ratio / A, B".
                return !string.IsNullOrEmpty(unitLabel) && useUnitLabel
                    ? new LazyLocalizationString(new LocalizableText(false, "{0} [{1}] / {2}", new LazyLocalizationString(transitionLabel).LocalizedValue, unitLabel, joined))
                    : new LazyLocalizationString(new LocalizableText(false, "{0} / {1}", new LazyLocalizationString(transitionLabel).LocalizedValue, joined));
            }
            return !string.IsNullOrEmpty(unitLabel) && useUnitLabel
                ? new LazyLocalizationString(new LocalizableText(false, "{0} [{1}]", new LazyLocalizationString(transitionLabel).LocalizedValue, unitLabel))
                : new LazyLocalizationString(transitionLabel);
        }

        /// <summary>
        /// Matrix types leave out the category suffix. Other types append the pelbevel category
        /// after " / ".
        /// </summary>
        public LazyLocalizationString GetLocalizableResultNameWithPelbeVelCategory(bool useUnitLabel = true)
        {
            var transitionLabel = this.Result.GetResultName();
            var unitLabel = this.Result.UnitLabel;
            var pelbeVelCategory = this.GetLocalizablePelbeVelCategory().LocalizedValue;
            // For example, name "Peak", unit "mV" and category "X" give "Peak [mV]" for matrix
            // types and "Peak [mV] / X" for all others.
            if (Result.ResultType == ResultType.Matrix || Result.ResultType == ResultType.HiMatrix)
            {
                return string.IsNullOrEmpty(unitLabel) || !useUnitLabel
                    ? new LazyLocalizationString(new LocalizableText(false, "{0}", new LazyLocalizationString(transitionLabel).LocalizedValue))
                    : new LazyLocalizationString(new LocalizableText(false, "{0} [{1}]", new LazyLocalizationString(transitionLabel).LocalizedValue, unitLabel));
            }
            else
            {
                return string.IsNullOrEmpty(unitLabel) || !useUnitLabel
                    ? new LazyLocalizationString(new LocalizableText(false, "{0} / {1}", new LazyLocalizationString(transitionLabel).LocalizedValue, pelbeVelCategory))
                    : new LazyLocalizationString(new LocalizableText(false, "{0} [{1}] / {2}", new LazyLocalizationString(transitionLabel).LocalizedValue, unitLabel, pelbeVelCategory));
            }
        }

        public LazyLocalizationString GetLocalizablePelbeVelCategory()
        {
            if (this.Result.ResultType == ResultType.Matrix || this.Result.ResultType == ResultType.HiMatrix)
            {
                // For matrix types the category is the single distinct source among the root
                // inputs, including the node itself if it is a root. The process controller name
                // is used where present, otherwise the calculation name. Zero or several sources
                // fall back to the node's own CalculationName.
                var sources = this.GetRootInputs(true)
                    .Select(x => string.IsNullOrEmpty(x.ProcessControllerName) ? x.Result.CalculationName : x.ProcessControllerName)
                    .Distinct()
                    .ToList();

                return new LazyLocalizationString(sources.Count != 1 ? this.Result.CalculationName : sources.First());
            }

            // Other types: one direct input gives that input's result name. Several inputs, or an
            // empty measurement unit name, give CalculationName. Only a root output with a
            // category reaches the last branch.
            return new LazyLocalizationString(this.DirectInputs.Count == 1
                ? this.DirectInputs.First().Result.GetResultName()
                : this.DirectInputs.Count > 1 || string.IsNullOrEmpty(this.MeasurementUnitName)
                    ? this.Result.CalculationName
                    : this.MeasurementUnitName);
        }

        public string GetLocalizedPelbeVelCategory(CultureInfo culture)
        {
            var pelbeVelCategory = this.GetLocalizablePelbeVelCategory().LocalizationString;
            // Plain strings are returned unchanged; only encoded localizable text is localized for
            // the given culture.
            return !pelbeVelCategory.IsEncodedLocalizableText() ? pelbeVelCategory : pelbeVelCategory.Localize(culture);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultGraphNode">ResultGraphNode</see> class.
        /// </summary>
        /// <param name="graph">The owning result graph.</param>
        /// <param name="result">The associated result.</param>
        /// <param name="index">The index, once a result graph is flattened to a list.</param>
        /// <param name="isEnabled">The result graph node's state.</param>
        /// <param name="calculationType">Calculation type name.</param>
        /// <param name="calculationIndex">Index in result calculation type.</param>
        public ResultGraphNode(ResultGraph graph, ResultDescription result, int index, bool isEnabled, string calculationType = null, int calculationIndex = -1)
        {
            this.Graph = graph;
            this.Result = result;
            this.Index = index;
            this.IsEnabled = isEnabled;
            this.CalculationType = calculationType;
            this.CalculationIndex = calculationIndex;
            // The link lists start empty and are mutable, so edges are added to them after
            // construction.
            this.DirectInputs = new List<ResultGraphNode>();
            this.DirectOutputs = new List<ResultGraphNode>();
            this.Siblings = new List<ResultGraphNode>();
        }

        /// <summary>
        /// Defines the default string representation of this instance.
        /// </summary>
        /// <returns>
        /// A string display name, default is to use grouped result names, ID and GlobalID.
        /// </returns>
        public override string ToString()
        {
            // Invariant culture keeps this text the same under any UI language.
            return string.Format("{0}, ID = {1}, GlobalID = {2}", Result.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / "), Result.ResultID, Result.GlobalResultId);
        }

        /// <summary>Creates a new object that is a copy of the current instance.</summary>
        /// <returns>A shallow copy.</returns>
        public ResultGraphNode ShallowClone(ResultGraph resultGraph)
        {
            // The new node belongs to the given graph and shares the same ResultDescription
            // object. Its link lists start empty, Data is null and Mark is zero.
            return new ResultGraphNode(
                resultGraph,
                this.Result,
                this.Index,
                this.IsEnabled,
                this.CalculationType,
                this.CalculationIndex);
        }

        public ResultGraphNode(ResultGraphNodeData data, ResultGraph graph) :
            this(graph, data.Result, data.Index, data.IsEnabled, data.CalculationType, data.CalculationIndex)
        {
        }

        /// <summary>
        /// Only these five values are exported. Links, Data and Mark are not included, so a node
        /// rebuilt through the data constructor starts without them.
        /// </summary>
        public ResultGraphNodeData ToData()
        {
            return new ResultGraphNodeData
            {
                Result = this.Result,
                Index = this.Index,
                IsEnabled = this.IsEnabled,
                CalculationIndex = this.CalculationIndex,
                CalculationType = this.CalculationType
            };
        }
    }
}
