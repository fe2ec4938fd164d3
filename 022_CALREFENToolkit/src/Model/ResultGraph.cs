/*
 * Builds a dependency graph of result descriptions, keyed by result id, and answers questions
 * about which results feed or follow which. Every constructor fills IdToNode and then calls
 * InitFromIdToNode, which recomputes Roots and rewires each node's DirectInputs, DirectOutputs and
 * Siblings from the ids in Result.Inputs. The query methods walk those links from chosen roots or
 * results and return nodes ordered by Index, with the ResultDescription variants keeping only
 * enabled nodes. The id-generation, calculability and controller-assignment methods share the
 * per-node Mark and Data fields as scratch state, so their calls must not interleave.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Data;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Model
{
    public class ResultGraph
    {
        public string Name { get; }

        /// <summary>
        /// TryGetValue leaves result at its default, so an unknown id yields null instead of
        /// throwing.
        /// </summary>
        public ResultGraphNode this[Guid resultId]
        {
            get
            {
                IdToNode.TryGetValue(resultId, out var result);
                return result;
            }
        }

        public List<ResultDescription> GetOutputResults()
        {
            return GetOutputResultNodes().Where(x => x.IsEnabled).Select(x => x.Result).ToList();
        }

        public List<ResultGraphNode> GetOutputResultNodes()
        {
            // The order comes from Index, which the constructors set from input position, rather
            // than from dictionary order.
            return IdToNode.Values.Where(x => x.IsOutput).OrderBy(x => x.Index).ToList();
        }

        public List<ResultDescription> GetRootOutputResultsForProcessController(string processControllerName)
        {
            return GetRootOutputResultNodesForProcessController(processControllerName).Where(x => x.IsEnabled).Select(x => x.Result).ToList();
        }

        public List<ResultGraphNode> GetRootOutputResultNodesForProcessController(string processControllerName)
        {
            // Roots is already sorted by Index in InitFromIdToNode, so no OrderBy is needed here.
            return Roots.Where(x => x.IsOutput && x.Result.CalculationName == processControllerName).ToList();
        }

        public List<ResultDescription> GetOutputResultsForProcessController(string processControllerName, bool includeRoots)
        {
            return GetOutputResultNodesForProcessController(processControllerName, includeRoots).Where(x => x.IsEnabled).Select(x => x.Result).ToList();
        }

        public List<ResultGraphNode> GetOutputResultNodesForProcessController(string processControllerName, bool includeRoots)
        {
            // The HashSet removes nodes reached from more than one root, and AggregateOutputs adds
            // each root's downstream nodes into it.
            var roots = Roots.Where(x => x.IsOutput && x.Result.CalculationName == processControllerName).ToList();
            var outputs = new HashSet<ResultGraphNode>();
            if (includeRoots) outputs.AddRange(roots);
            foreach (var root in roots)
            {
                root.AggregateOutputs(outputs);
            }
            // This removal runs after aggregation, so a matched root is excluded even when another
            // matched root reaches it.
            if (!includeRoots) outputs.RemoveRange(roots);
            return outputs.OrderBy(x => x.Index).ToList();
        }

        public List<ResultDescription> GetRootOutputResultsForMeasurementUnit(string measurementUnitName)
        {
            return GetRootOutputResultNodesForMeasurementUnit(measurementUnitName).Where(x => x.IsEnabled).Select(x => x.Result).ToList();
        }

        public List<ResultGraphNode> GetRootOutputResultNodesForMeasurementUnit(string measurementUnitName)
        {
            return Roots.Where(x => x.IsOutput && x.Result.ResultCategory == measurementUnitName).ToList();
        }

        public List<ResultDescription> GetOutputResultsForMeasurementUnit(string measurementUnitName, bool includeRoots)
        {
            return GetOutputResultNodesForMeasurementUnit(measurementUnitName, includeRoots).Where(x => x.IsEnabled).Select(x => x.Result).ToList();
        }

        public List<ResultGraphNode> GetOutputResultNodesForMeasurementUnit(string measurementUnitName, bool includeRoots)
        {
            var roots = Roots.Where(x => x.IsOutput && x.Result.ResultCategory == measurementUnitName).ToList();
            var outputs = new HashSet<ResultGraphNode>();
            if (includeRoots) outputs.AddRange(roots);
            foreach (var root in roots)
            {
                root.AggregateOutputs(outputs);
            }
            if (!includeRoots) outputs.RemoveRange(roots);
            return outputs.OrderBy(x => x.Index).ToList();
        }

        public List<ResultDescription> GetOutputResultsForMeasurementUnits(List<string> measurementUnitNames, bool includeRoots)
        {
            return GetOutputResultNodesForMeasurementUnits(measurementUnitNames, includeRoots).Where(x => x.IsEnabled).Select(x => x.Result).ToList();
        }

        public List<ResultGraphNode> GetOutputResultNodesForMeasurementUnits(List<string> measurementUnitNames, bool includeRoots)
        {
            // Same walk as the single-unit variant, but a root qualifies when its ResultCategory
            // is any of the given names.
            var roots = Roots.Where(x => x.IsOutput && measurementUnitNames.Contains(x.Result.ResultCategory)).ToList();
            var outputs = new HashSet<ResultGraphNode>();
            if (includeRoots) outputs.AddRange(roots);
            foreach (var root in roots)
            {
                root.AggregateOutputs(outputs);
            }
            if (!includeRoots) outputs.RemoveRange(roots);
            return outputs.OrderBy(x => x.Index).ToList();
        }

        public List<ResultDescription> GetOutputResultsForAnyOfResults(List<ResultDescription> results, bool includeResults)
        {
            return GetOutputResultNodesForAnyOfResults(results, includeResults).Where(x => x.IsEnabled).Select(x => x.Result).ToList();
        }

        /// <summary>
        /// Unlike the root-based variants, the given nodes are not added up front, so
        /// includeResults only decides whether they are removed afterwards.
        /// </summary>
        public List<ResultGraphNode> GetOutputResultNodesForAnyOfResults(IEnumerable<Guid> results, bool includeResults)
        {
            var outputs = new HashSet<ResultGraphNode>();
            // IdToNode[x] throws KeyNotFoundException for an id that is not in the graph, and
            // ToList ensures a lazy id sequence is read only once.
            var nodes = results.Select(x => IdToNode[x]).ToList();
            foreach (var node in nodes) node.AggregateOutputs(outputs);
            if (!includeResults) outputs.RemoveRange(nodes);
            return outputs.OrderBy(x => x.Index).ToList();
        }
        public List<ResultGraphNode> GetOutputResultNodesForAnyOfResults(List<ResultDescription> results, bool includeResults)
        {
            return GetOutputResultNodesForAnyOfResults(results.Select(x => x.ResultID), includeResults);
        }

        /// <summary>
        /// Finds every node that can be computed once the given results and all roots are known, by
        /// forward propagation through Mark.
        /// </summary>
        public List<ResultGraphNode> GetCalculateableResultNodes(List<ResultDescription> results, bool includeResults)
        {
            // Going through the indexer instead of IdToNode[...] means that ids not in the graph
            // are dropped silently.
            var nodes = results.Select(x => this[x.ResultID]).Where(x => x != null).ToList();
            var outputs = new HashSet<ResultGraphNode>(nodes);

            // Mark 1 means already known. Every root and every given result starts as known, and
            // every other node starts at 0.
            foreach (var node in IdToNode.Values)
                node.Mark = (outputs.Contains(node) || node.IsRoot) ? 1 : 0;

            bool changedSomething;
            do
            {
                changedSomething = false;
                // A node qualifies when all of its direct inputs are known. All is true on an
                // empty list, so a non-root with no in-graph inputs is added on the first pass.
                // Marks set during a pass are seen later in the same lazy Where, so chain R→A→B
                // can finish in one pass, or in two if B is enumerated first. Nodes on a cycle
                // never qualify, and the loop stops after a pass that adds nothing.
                foreach (var node in IdToNode.Values.Where(x => x.Mark == 0 && x.DirectInputs.All(y => y.Mark != 0)))
                {
                    outputs.Add(node);
                    node.Mark = 1;
                    changedSomething = true;
                }
            } while (changedSomething);

            // Roots are in the result only when they were passed in, because the propagation adds
            // only nodes that started unmarked.
            if (!includeResults) outputs.RemoveRange(nodes);
            return outputs.OrderBy(x => x.Index).ToList();
        }

        public Dictionary<Guid, List<string>> GetProducingSequencesByResultId()
        {
            // Maps each result id to the distinct sequence names of the root inputs that feed it.
            return IdToNode.ToDictionary(x => x.Key, x => x.Value.GetRootInputs(true).Select(y => y.SequenceName).Distinct().ToList());
        }

        /// <summary>
        /// Each node is enabled only if its id is in the list, so unlisted nodes are disabled and
        /// listed ids missing from the graph are ignored.
        /// </summary>
        public void UpdateIsEnabledForAllNodes(List<ResultDescription> enabledResults)
        {
            var enabledIds = new HashSet<Guid>(enabledResults.Select(x => x.ResultID));
            foreach (var kvp in IdToNode)
            {
                kvp.Value.IsEnabled = enabledIds.Contains(kvp.Key);
            }
        }

        public void GenerateGlobalResultIds()
        {
            // The marks are reset first because GetCalculateableResultNodes and the other id
            // generator leave stale values.
            foreach (var node in IdToNode.Values) node.Mark = 0;
            foreach (var node in Roots)
            {
                node.Result.GlobalResultId = node.Result.ResultID;
                node.Mark = 1;
            }
            bool changedSomething;
            do
            {
                changedSomething = false;
                // The Any() check keeps non-roots with no in-graph inputs out of propagation, so
                // they fall through to the final loop.
                foreach (var node in IdToNode.Values.Where(x => x.Mark == 0 && x.DirectInputs.Any() && x.DirectInputs.All(y => y.Mark != 0)))
                {
                    // The key is the calculation name, a dot, the invariant name and then each
                    // input's global id in DirectInputs order, which follows the order of
                    // Result.Inputs. For example, calculation "Sum", name "Total" and one root
                    // input with id g1 give "Sum.Total" followed by g1 as a string. Equal names
                    // with equal inputs therefore produce equal strings.
                    var str = (node.Result.CalculationName ?? string.Empty) + "." + node.Result.GetLocalizedResultName(CultureInfo.InvariantCulture);
                    foreach (var input in node.DirectInputs)
                    {
                        str += input.Result.GlobalResultId.ToString();
                    }
                    node.Result.GlobalResultId = str.GenerateFromString();
                    node.Mark = 1;
                    changedSomething = true;
                }
            } while (changedSomething);

            // Nodes never reached, such as those on or behind a cycle, keep their local ResultID
            // as their global id.
            foreach (var node in IdToNode.Values.Where(x => x.Mark == 0))
            {
                node.Result.GlobalResultId = node.Result.ResultID;
            }
        }

        /// <summary>
        /// Works like GenerateGlobalResultIds, except that roots are keyed by the measurement
        /// system name plus their qualified name instead of keeping their local id.
        /// </summary>
        public void GenerateInProcessGlobalResultIds(string measurementSystemName)
        {
            foreach (var node in IdToNode.Values) node.Mark = 0;
            foreach (var node in Roots)
            {
                var str = measurementSystemName + "|" + node.Result.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ");
                node.Result.GlobalResultId = str.GenerateFromString();
                node.Mark = 1;
            }
            bool changedSomething;
            do
            {
                changedSomething = false;
                foreach (var node in IdToNode.Values.Where(x => x.Mark == 0 && x.DirectInputs.Any() && x.DirectInputs.All(y => y.Mark != 0)))
                {
                    // Outside "Color" calculations the category is left out of the key. Derived
                    // results that differ only in category, and that have identical inputs,
                    // therefore get the same string.
                    var str = node.CalculationType != "Color" ?
                        node.Result.GetLocalizedQualifiedNameWithoutCategory(CultureInfo.InvariantCulture, " / ") :
                        node.Result.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ");
                    str += "|";
                    foreach (var input in node.DirectInputs)
                    {
                        str += input.Result.GlobalResultId.ToString();
                    }
                    node.Result.GlobalResultId = str.GenerateFromString();
                    node.Mark = 1;
                    changedSomething = true;
                }
            } while (changedSomething);

            foreach (var node in IdToNode.Values.Where(x => x.Mark == 0))
            {
                node.Result.GlobalResultId = node.Result.ResultID;
            }
        }

        /// <summary>
        /// Re-keys the whole graph by GlobalResultId. One of the Generate...GlobalResultIds methods
        /// must run first.
        /// </summary>
        public void ReplaceLocalWithGlobalResultIds()
        {
            var newGraph = new Dictionary<Guid, ResultGraphNode>();
            foreach (var node in IdToNode)
            {
                var newId = node.Value.Result.GlobalResultId;
                // The duplicate check runs before anything is changed, so this exception leaves
                // ids and the dictionary as they were.
                if (newGraph.ContainsKey(newId))
                {
                    throw new Exception("ReplaceLocalWithGlobalResultIds failed due to duplicate global result id. Results: '" + node.Value.Result.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ") + "' and '" + newGraph[newId].Result.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ") + "'");
                }
                newGraph[newId] = node.Value;
            }

            // Every id listed in any Result.Inputs must be a key of the graph, because the
            // translate indexer throws for other ids after some results have already been
            // rewritten.
            var translate = IdToNode.ToDictionary(x => x.Key, x => x.Value.Result.GlobalResultId);
            foreach (var result in IdToNode.Values.Select(x => x.Result))
            {
                result.ResultID = result.GlobalResultId;
                if (result.Inputs != null)
                {
                    // Inputs are rewritten in place, keeping their order, so later
                    // InitFromIdToNode calls and sibling keys use the new ids.
                    for (var i = 0; i < result.Inputs.Count; i++)
                        result.Inputs[i] = translate[result.Inputs[i]];
                }
            }

            // IdToNode has no setter, so the same dictionary is refilled. The node objects and
            // their links do not change, which is why no rewiring is needed.
            IdToNode.Clear();
            foreach (var kvp in newGraph)
            {
                IdToNode.Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Nodes already present keep their own Result and become enabled if either graph enables
        /// them, and new nodes are cloned so that they attach to this graph.
        /// </summary>
        public void Merge(ResultGraph other)
        {
            foreach (var kvp in other.IdToNode)
            {
                if (IdToNode.ContainsKey(kvp.Key))
                {
                    IdToNode[kvp.Key].IsEnabled |= kvp.Value.IsEnabled;
                }
                else
                {
                    IdToNode.Add(kvp.Key, kvp.Value.ShallowClone(this));
                }
            }
            // A rewire is needed because the added nodes may link to existing ones and may be new
            // roots.
            InitFromIdToNode();
        }

        public ResultGraph Clone()
        {
            return new ResultGraph(this);
        }

        /// <summary>
        /// Writes into each node's Data the name of the process controller that should compute it,
        /// or leaves null where none applies. orderedProcessControllers gives each controller name
        /// a rank, and every name looked up must be a key, because the dictionary indexer throws
        /// otherwise.
        /// </summary>
        public void ComputeCalculatingProcessControllerIntoData(string processControllerName, bool isInProcess, Dictionary<string, int> orderedProcessControllers)
        {
            var unvisitedNodes = new HashSet<ResultGraphNode>(IdToNode.Values);
            foreach (var node in unvisitedNodes) node.Data = null;

            foreach (var node in unvisitedNodes.ToList())
            {
                // These nodes are excluded from the start, so they keep Data null and also count
                // as outside the set for the containment checks below.
                if (node.IsInCircularDependency || !node.DirectInputsAreConsistentWithResultDescription ||
                    node.Result.ResultSourceType == ResultSourceType.Imported) unvisitedNodes.Remove(node);
            }

            if (isInProcess)
            {
                foreach (var node in unvisitedNodes)
                {
                    // In-process mode tags a node only when its whole upstream chain survived the
                    // exclusions, and every tagged node gets the one given controller.
                    if (node.AggregateInputs().All(unvisitedNodes.Contains)) node.Data = processControllerName;
                }
                return;
            }

            // Boundary nodes are database imports, Constants, generated roots and independent roots (no inputs and no instructions)
            unvisitedNodes.RemoveWhere(x => x.IsRoot && !x.IsDatabaseImport && !x.IsConstant && string.IsNullOrEmpty(x.ProcessControllerName));
            // For non-roots, their inputs should all be in the graph, otherwise they are dependent on a root that is computeable, and should be found based on that root
            unvisitedNodes.RemoveWhere(x => !x.IsRoot && x.AggregateInputs().Any(y => !unvisitedNodes.Contains(y)));

            // Some boundary nodes already have controllers to compute them. We set the data to whatever they have, and then remove from the set as resolved
            foreach (var node in unvisitedNodes.Where(x => !x.IsDatabaseImport && !x.IsConstant).ToList())
            {
                // For example, with ranks {"A":1,"B":2} and root inputs tagged A and B, the node
                // gets "B". If no root input has a controller, Data stays null and the node is
                // handled in the final loop.
                var rootInputs = node.GetRootInputs(true);
                node.Data = rootInputs.Select(x => x.ProcessControllerName).Where(x => !string.IsNullOrEmpty(x))
                    .OrderByDescending(x => orderedProcessControllers[x])
                    .FirstOrDefault();

                if (node.Data != null) unvisitedNodes.Remove(node);
            }

            // The controller with the highest order value is used as the fallback; First throws
            // when the ordering dictionary is empty, so callers must pass at least one controller.
            var latest = orderedProcessControllers.OrderByDescending(x => x.Value).First().Key;
            // Lastly, the graph is fully enclosed and not already tagged from the root. For the remaining nodes, tag root outputs with the latest controller that
            // uses these refs. Tag the rest with the data of the latest root output that has data
            foreach (var node in unvisitedNodes.ToList())
            {
                // Each tagged node is removed from the set, so later nodes only see outputs that
                // are still unresolved or that have a controller name. Because of this, the result
                // can depend on the order of the snapshot.
                var rootOutputs = node.AggregateOutputs().Where(x => !string.IsNullOrEmpty(x.ProcessControllerName) || unvisitedNodes.Contains(x)).ToList();
                node.Data = rootOutputs.Where(x => x.Data != null).Select(x => (string)x.Data)
                    .OrderByDescending(x => orderedProcessControllers[x]).FirstOrDefault() ?? latest;
                // Outputs that are still untagged inherit this node's choice, so they may already
                // have Data when their own iteration comes.
                rootOutputs.Where(x => x.Data == null).ForEach(x => x.Data = node.Data);
                unvisitedNodes.Remove(node);
            }
        }

        /// <summary>
        /// Each new node gets an Index below the current minimum, so they sort before the existing
        /// nodes. For example, with a minimum of 0 and three results, they get -3, -2 and -1. An id
        /// that is already present makes Dictionary.Add throw.
        /// </summary>
        public void AddFirst(List<ResultDescription> results)
        {
            var index = (IdToNode.Any() ? IdToNode.Min(x => x.Value.Index) : 0) - results.Count;
            for (var i = 0; i < results.Count; i++)
            {
                IdToNode.Add(results[i].ResultID, new ResultGraphNode(this, results[i], index + i));
            }
            InitFromIdToNode();
        }

        public IProductDefinition CreateProduct()
        {
            var product = new ProductDefinition
            {
                Description = new ProductDescription { Name = Name, ProductID = Guid.NewGuid() },
                Products = { new ProductContainer() }
            };
            var calculationDescriptions = new CalculationDescriptionCollection();
            // Results with the same ResultID are merged, keeping the first, and the rest are
            // grouped into one calculation description for each CalculationName. Each call creates
            // a new random ProductID.
            foreach (var group in IdToNode.Values.Select(x => x.Result).ToLookup(r => r.ResultID).ToDictionary(kl => kl.Key, kl => kl.First()).Values.ToLookup(r => r.CalculationName))
            {
                // The cast gives the group the static type IEnumerable<ResultDescription>, which
                // fixes the overload that is chosen.
                calculationDescriptions.Add(CreateCalculationDescription(group.Key, (IEnumerable<ResultDescription>)group));
            }
            product.Current.CalculationSetting.CalculationDescriptions = calculationDescriptions;
            return product;
        }

        /// <summary>
        /// Unlike CreateProduct, this does no de-duplication. The Select is lazy, so each
        /// enumeration builds new descriptions.
        /// </summary>
        public static IEnumerable<CalculationDescription> CreateCalculationDescriptions(ResultDescription[] results)
        {
            return results.ToLookup(r => r.CalculationName).Select(x => CreateCalculationDescription(x.Key, (IEnumerable<ResultDescription>)x));
        }

        static CalculationDescription CreateCalculationDescription(string calculationName, IEnumerable<OutputResultDefinition> outputs)
        {
            return new CalculationDescription
            {
                CalculationName = calculationName,
                Outputs = new OutputResultDefinitionCollection(outputs)
            };
        }

        public static CalculationDescription CreateCalculationDescription(string calculationName, IEnumerable<IResult> results)
        {
            return CreateCalculationDescription(calculationName, results.Select(CreateOutputResultDefinition));
        }

        static CalculationDescription CreateCalculationDescription(string calculationName, IEnumerable<ResultDescription> outputs)
        {
            return new CalculationDescription
            {
                CalculationName = calculationName,
                Outputs = new OutputResultDefinitionCollection(outputs.Select(x => CreateOutputResultDefinition(x, x.ResultType)))
            };
        }

        private static OutputResultDefinition CreateOutputResultDefinition(IResult result)
        {
            return CreateOutputResultDefinition(result.Info, result.ResultType);
        }

        public static OutputResultDefinition CreateOutputResultDefinition(ResultDescription info, ResultType resultType)
        {
            return new OutputResultDefinition(resultType, true, info);
        }

        /// <summary>
        /// Index is the position in the list. A duplicate id is logged and skipped with the first
        /// entry kept, which leaves a gap in the indices.
        /// </summary>
        public ResultGraph(IList<ResultDescription> results, string name)
        {
            Name = name;
            IdToNode = new Dictionary<Guid, ResultGraphNode>();
            for (var i = 0; i < results.Count; i++)
            {
                var result = results[i];
                if (!IdToNode.ContainsKey(result.ResultID))
                {
                    IdToNode.Add(result.ResultID, new ResultGraphNode(this, result, i));
                }
                else
                {
                    Logger.Error($"Unexpected duplicate result id {result.ResultID} while generating nodes!. Exisiting result: {IdToNode[result.ResultID].Result.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ")}. New result: {result.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ")}");
                }
            }
            InitFromIdToNode();
        }


        /// <summary>
        /// Same as the list constructor, but each node also takes its enabled flag from its
        /// definition.
        /// </summary>
        public ResultGraph(IList<OutputResultDefinition> definitions, string name)
        {
            Name = name;
            IdToNode = new Dictionary<Guid, ResultGraphNode>();
            for (var i = 0; i < definitions.Count; i++)
            {
                var result = definitions[i];
                if (!IdToNode.ContainsKey(result.Output.ResultID))
                {
                    IdToNode.Add(result.Output.ResultID, new ResultGraphNode(this, result.Output, i, result.IsEnabled));
                }
                else
                {
                    Logger.Error($"Unexpected duplicate result id {result.Output.ResultID} while generating nodes!. Exisiting result: {IdToNode[result.Output.ResultID].Result.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ")}. New result: {result.Output.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ")}");
                }
            }
            InitFromIdToNode();
        }

        public ResultGraph(IProductDefinition product, string name) : this(product.Current.CalculationSetting.CalculationDescriptions, product.Current.EvaluationSetting.EvaluationDescriptions, name) { }
        /// <summary>
        /// Nodes follow calculation order, and within each calculation the constant inputs come
        /// before the outputs. Each node also gets the calculation's type, its position and any
        /// evaluation that matches its result id.
        /// </summary>
        public ResultGraph(IEnumerable<CalculationDescription> calculations, IEnumerable<EvaluationDescription> evaluations, string name)
        {
            Name = name;
            IdToNode = new Dictionary<Guid, ResultGraphNode>();

            var idToEvaluation = new Dictionary<Guid, EvaluationDescription>();
            // Evaluations without a Result are skipped, and for a repeated result id only the
            // first one is kept, with the rest logged.
            if (evaluations != null)
            {
                foreach (var ed in evaluations.Where(x => x.Result != null))
                {
                    var resultId = ed.Result.ResultID;
                    if (!idToEvaluation.ContainsKey(resultId))
                    {
                        idToEvaluation.Add(resultId, ed);
                    }
                    else
                    {
                        Logger.Error($"Unexpected duplicate result id {resultId} while generating evaluation description map!. Existing description: {idToEvaluation[resultId].Result.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ")}. New description: {ed.Result.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ")}");
                    }
                }
            }

            // resultIndex advances only when a node is actually added, so unlike the list
            // constructors it has no gaps. cIndex counts calculations.
            var resultIndex = 0;
            var cIndex = 0;
            foreach (var cd in calculations)
            {
                // Constant inputs are always added as enabled. The same constant used by a later
                // calculation is reported as a duplicate and keeps its first entry.
                foreach (var result in cd.Inputs.Where(x => x.Output is ConstantResultDescription))
                {
                    var resultId = result.Output.ResultID;
                    idToEvaluation.TryGetValue(resultId, out var ed);

                    if (!IdToNode.ContainsKey(resultId))
                        IdToNode.Add(resultId, new ResultGraphNode(this, result.Output, resultIndex++, true, cd.CalculationType, cIndex, ed));
                    else
                        Logger.Error($"Unexpected duplicate result id {resultId} while generating nodes!. Existing result: {IdToNode[resultId].Result.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ")}. New result: {result.Output.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ")}");
                }

                foreach (var result in cd.Outputs.Where(x => x.Output != null))
                {
                    var resultId = result.Output.ResultID;
                    idToEvaluation.TryGetValue(resultId, out var ed);

                    if (!IdToNode.ContainsKey(resultId))
                        IdToNode.Add(resultId, new ResultGraphNode(this, result.Output, resultIndex++, result.IsEnabled, cd.CalculationType, cIndex, ed));
                    else
                        Logger.Error($"Unexpected duplicate result id {resultId} while generating nodes!. Existing result: {IdToNode[resultId].Result.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ")}. New result: {result.Output.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ")}");
                }
                cIndex++;
            }
            InitFromIdToNode();
        }

        public ResultGraph(ResultGraph other, string name) : this(other)
        {
            Name = name;
        }

        private ResultGraph(ResultGraph other)
        {
            Name = other.Name;
            IdToNode = other.IdToNode.ToDictionary(x => x.Key, x => x.Value.ShallowClone(this));
            InitFromIdToNode();
        }

        /// <summary>
        /// Rebuilds all derived structure from IdToNode. It is the only place that sets Roots, so
        /// any path that changes the nodes must call it.
        /// </summary>
        private void InitFromIdToNode()
        {
            Roots = new List<ResultGraphNode>(IdToNode.Values.Where(x => x.IsRoot).OrderBy(x => x.Index));

            foreach (var node in IdToNode.Values)
            {
                // The lists are cleared first so that rewiring after Merge or AddFirst does not
                // create duplicate links.
                node.DirectInputs.Clear();
                node.DirectOutputs.Clear();
                node.Siblings.Clear();
            }

            foreach (var child in IdToNode.Values.Where(x => !x.IsRoot))
            {
                // Only non-roots are wired. Input ids not in the graph are skipped, and a repeated
                // input id creates a repeated link.
                foreach (var id in child.Result.Inputs)
                {
                    if (IdToNode.TryGetValue(id, out var parent))
                    {
                        parent.DirectOutputs.Add(child);
                        child.DirectInputs.Add(parent);
                    }
                }
            }

            // Nodes from the same calculation with the same input ids in the same order share a
            // key. For example, two outputs of "Mean" with inputs [a,b] become siblings, and each
            // sibling list also contains the node itself.
            foreach (var group in IdToNode.Values.GroupBy(x => x.Result.CalculationName + string.Join("", x.Result.Inputs ?? new List<Guid>())))
            {
                var nodes = group.ToList();
                foreach (var node in nodes)
                {
                    node.Siblings.AddRange(nodes);
                }
            }
        }

        /// <summary>
        /// A single shared instance, so any mutating call on it changes it for every user.
        /// </summary>
        public static readonly ResultGraph Empty = new ResultGraph(new ResultDescription[0], "Empty");

        public ResultGraph(ResultGraphData data)
        {
            Name = data.Name;
            IdToNode = new Dictionary<Guid, ResultGraphNode>();
            foreach (var nd in data.Nodes)
            {
                var node = new ResultGraphNode(nd, this);
                // Keys come from each node's Result.ResultID, and a repeated id makes
                // Dictionary.Add throw.
                IdToNode.Add(node.Result.ResultID, node);
            }
            InitFromIdToNode();
        }

        public ResultGraphData ToData()
        {
            // Nodes are written in dictionary order, and Index is not used for ordering.
            return new ResultGraphData
            {
                Name = Name,
                Nodes = IdToNode.Values.Select(x => x.ToData()).ToList()
            };
        }

        /// <summary>
        /// Mutated in place by the methods above. Direct edits leave Roots and the node links out
        /// of date.
        /// </summary>
        public Dictionary<Guid, ResultGraphNode> IdToNode { get; }
        public List<ResultGraphNode> Roots { get; private set; }
    }
}
