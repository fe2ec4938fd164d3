/*
 * Caches the output result definitions of a product's calculation descriptions and derives several
 * views from them: the enabled outputs with duplicates removed, a lookup by result id, two result
 * graphs built on demand, and a map from result id to the names of producing sequences. The update
 * calls rebuild AllOutputs and AvailableOutputs and drop the cached graphs, so the next read
 * rebuilds them. The AvailableOutputs setter drops the id lookup and tells each step in the
 * attached StepsViewModel that the available results changed. Producing sequences come from a
 * delegate passed to UpdateProducingSequences and are computed on the first read after each
 * invalidation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Localization;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup
{
    public class AvailableOutputsCache
    {
        private List<OutputResultDefinition> _availableOutputs = new List<OutputResultDefinition>();
        private IDictionary<Guid, OutputResultDefinition> _availableOutputsMap = new Dictionary<Guid, OutputResultDefinition>();
        /// <summary>
        /// Delegate that builds the producing-sequence map from this cache; it is kept so the map
        /// can be recomputed after invalidation.
        /// </summary>
        private Func<AvailableOutputsCache, Dictionary<Guid, string[]>> _computeProducingSequences;
        /// <summary>
        /// Holds the delegate's last result; null means not yet computed or invalidated.
        /// </summary>
        private Dictionary<Guid, string[]> _producingSequences;
        public IProductDefinition ProductDefinition { get; set; }
        
        /// <summary>
        /// A collection passed in explicitly takes precedence; otherwise the collection is read
        /// from the product definition's current calculation setting.
        /// </summary>
        public CALREFEN.Math.Calculation.CalculationDescriptionCollection CalculationDescriptions =>
            _calculationDescriptions ?? ProductDefinition.Current.CalculationSetting.CalculationDescriptions;

        public CALREFEN.Toolkit.Product.EvaluationDescriptionCollection EvaluationDescriptions =>
            ProductDefinition?.Current.EvaluationSetting.EvaluationDescriptions;

        public StepsViewModel List { get; set; }

        public ResultGraph OverrideResultGraph { get; set; }

        /// <summary>
        /// When an override graph is set, it is returned as is and the cached graph is neither
        /// built nor read.
        /// </summary>
        public ResultGraph ResultGraph => OverrideResultGraph ?? (_resultGraph ??= CreateResultGraph());

        public ResultGraph HistoricalResultGraph => _historicalResultGraph ??= CreateHistoricalResultGraph();

        /// <summary>
        /// Stays null while no delegate is set; a null delegate result leaves the cache empty, so
        /// the next read calls the delegate again.
        /// </summary>
        public Dictionary<Guid, string[]> ProducingSequences => _producingSequences ??= _computeProducingSequences?.Invoke(this);

        public void UpdateProducingSequences(Func<AvailableOutputsCache, Dictionary<Guid, string[]>> computeProducingSequences)
        {
            _computeProducingSequences = computeProducingSequences;
            _producingSequences = null; // invalidate cache
        }

        /// <summary>
        /// Returns null when there is nothing to check or one sequence produces every result, and
        /// otherwise a warning whose Source is the given id. Result ids with no producing sequence
        /// are dropped first, so they never trigger the warning. Each sequence name is then counted
        /// across the remaining ids; a name counted once per id means one sequence produces them
        /// all. Example: A→[s1,s2] and B→[s2] count s2 twice for two ids, so null; A→[s1] and
        /// B→[s2] reach no count of 2, so a warning.
        /// </summary>
        public ModelCheckResultViewModel CheckAllResultsProducedByAtLeastOneSequence(List<Guid> resultIds, string warningMessage, long modelCheckResultId)
        {
            var producingSequences = ProducingSequences;
            if (producingSequences == null || resultIds?.Any() != true)
            {
                return null;
            }

            resultIds = resultIds
                .Where(x => producingSequences.TryGetValue(x, out var sequences) && sequences.Any())
                .ToList();

            if (!resultIds.Any())
            {
                return null; // no sequences
            }

            if (resultIds.SelectMany(x => producingSequences[x])
                .ToLookup(x => x)
                .Any(x => x.Count() == resultIds.Count))
            {
                return null; // OK
            }

            return new ModelCheckResultViewModel(new ModelCheckResult
            {
                Message = warningMessage,
                Source = modelCheckResultId.ToString(CultureInfo.InvariantCulture),
                Type = ModelCheckResultType.Warning
            }, null);
        }
        
        public List<OutputResultDefinition> AllOutputs { get; private set; }
        
        public List<OutputResultDefinition> AvailableOutputs
        {
            get => _availableOutputs;
            // The list is replaced only when its contents differ by Output equality, and the
            // lookup is then dropped so it is rebuilt. Steps are notified on every set, equal or
            // not.
            private set
            {
                if (value != _availableOutputs && (value == null || _availableOutputs == null ||
                                                   !value.SequenceEqual(_availableOutputs, new OutputResultDefinitionEqualityComparer())))
                {
                    _availableOutputs = value;
                    _availableOutputsMap = null;
                }

                InvokeAvailableResultsChanged();
            }
        }
        
        /// <summary>
        /// Built on first read from the available outputs; ToDictionary throws on a duplicate
        /// ResultID, and the de-duplication in UpdateAllAndAvailableOutputs keeps duplicates out of
        /// the list.
        /// </summary>
        public IDictionary<Guid, OutputResultDefinition> AvailableOutputsMap => _availableOutputsMap ??=
            _availableOutputs?.ToDictionary(x => x.Output.ResultID) ?? new Dictionary<Guid, OutputResultDefinition>();
        
        public List<ResultGroup> GroupedResults { get; set; }

        private ResultGraph _resultGraph;
        private ResultGraph _historicalResultGraph;
        private CALREFEN.Math.Calculation.CalculationDescriptionCollection _calculationDescriptions;

        public AvailableOutputsCache(IProductDefinition productDefinition, StepsViewModel list)
        {
            ProductDefinition = productDefinition;
            AllOutputs = new List<OutputResultDefinition>();
            List = list;
        }

        /// <summary>
        /// Without a product definition, outputs come only from the given collection, and no steps
        /// are notified because List stays null.
        /// </summary>
        public AvailableOutputsCache(CALREFEN.Math.Calculation.CalculationDescriptionCollection calculationDescriptions)
        {
            _calculationDescriptions = calculationDescriptions;
            AllOutputs = new List<OutputResultDefinition>();
            UpdateFrom(calculationDescriptions);
        }

        public void UpdateFrom(IProductDefinition productDefinition)
        {
            ProductDefinition = productDefinition;
            UpdateAllAndAvailableOutputs();
        }

        public void UpdateFrom(CALREFEN.Math.Calculation.CalculationDescriptionCollection calculationDescriptions)
        {
            _calculationDescriptions = calculationDescriptions;
            UpdateAllAndAvailableOutputs();
        }
        
        /// <summary>
        /// Global result ids are regenerated first (Garmerio mode with a product definition), so
        /// the flattened outputs carry the new ids; the cached graphs are then dropped so they are
        /// rebuilt from these outputs.
        /// </summary>
        public void UpdateAllAndAvailableOutputs()
        {
            if (UserInterface.IsGarmerio && ProductDefinition != null)
            {
                UpdateGlobalResultIds(ProductDefinition);
            }

            AllOutputs = CalculationDescriptions.SelectMany(x => x.Outputs).ToList();
            _resultGraph = null;
            _historicalResultGraph = null;
            // Keeps only the first enabled output for each ResultID. Example: enabled ids X, Y, X
            // give X, Y, so the counts below are 2 and 3 and differ.
            var availableOutputs = AllOutputs.Where(x => x.IsEnabled).ToLookup(x => x.Output.ResultID)
                .ToDictionary(kl => kl.Key, kl => kl.First()).Values.ToList();

            // The full enabled list is set first and replaced by the de-duplicated one only when
            // duplicates exist, so the setter may notify the steps twice.
            AvailableOutputs = AllOutputs.Where(x => x.IsEnabled).ToList();
            if (availableOutputs.Count != AvailableOutputs.Count)
            {
                Logger.Warning("Filtered out unexpected existing result id(s) while gathering available outputs!");
                AvailableOutputs = availableOutputs;
            }

            if (UserInterface.IsInProcess)
            {
                // Passes the current delegate back in only to clear the cached producing-sequence
                // map.
                UpdateProducingSequences(_computeProducingSequences);
            }
        }

        private ResultGraph CreateResultGraph()
        {
            // Without calculation descriptions, the graph is built from the flat output list;
            // evaluation descriptions are used only on the description path.
            if (CalculationDescriptions == null)
            {
                if (AllOutputs == null)
                {
                    return null;
                }

                return new ResultGraph(AllOutputs, "Cache (from AllOutputs)");
            }

            return new ResultGraph(CalculationDescriptions, EvaluationDescriptions, "Cache (from CalculationDescriptions)");
        }
        
        private ResultGraph CreateHistoricalResultGraph()
        {
            if (AvailableOutputs == null)
            {
                return null;
            }

            // Works on the results returned by Clone, so the ResultID and Inputs changes below
            // apply to those results and not to the cached outputs.
            var clonedResults = AvailableOutputs.Select(x => x.Output).ToList();
            clonedResults = clonedResults.Select(x => x.Clone()).ToList();
            // Maps each local ResultID to its global id. When two outputs share a ResultID, the
            // first one is kept.
            var idToGlobal = AllOutputs.Where(x => x.Output != null).ToLookup(x => x.Output.ResultID)
                .ToDictionary(kl => kl.Key, kl => kl.First().Output.GlobalResultId);
            
            foreach (var result in clonedResults)
            {
                // NOTE: CAL-460 and linked issues
                // 1. Since IResult.ResultID now refers to the GlobalResultId, we have to regenerate the Result graph with 
                //    ResultID in mind. Therefore all history results need to keep their (potentially) correct global ids, 
                //    so we have to assign ResultID accordingly.
                result.ResultID = result.GlobalResultId;
                // Inputs hold local ids; each is swapped for its global id through idToGlobal, and
                // inputs with no matching output in AllOutputs are dropped. idToGlobal also covers
                // disabled outputs, so an input that comes from a disabled output is still mapped.
                result.Inputs = result.Inputs?.Where(x => idToGlobal.ContainsKey(x)).Select(x => idToGlobal[x]).ToList();
            }

            return new ResultGraph(clonedResults, "Historical Cache (from AvailableOutputs)");
        }
        
        /// <summary>
        /// Builds a temporary graph from the calculation descriptions and has it generate global
        /// ids. It then copies to each evaluation result and each view item result the global id of
        /// the node with the same ResultID; results without a matching node keep their current id.
        /// Nothing changes when there is no calculation setting.
        /// </summary>
        public static void UpdateGlobalResultIds(IProductDefinition productDefinition)
        {
            var calculationSetting = productDefinition.Current.ProductParts.OfType<ProductCalculationSetting>().FirstOrDefault();
            if (calculationSetting != null)
            {
                var newResultGraph = new ResultGraph(calculationSetting.CalculationDescriptions, null, "Update");
                newResultGraph.GenerateGlobalResultIds();
                
                var evaluationSetting = productDefinition.Current.ProductParts.OfType<ProductEvaluationSetting>().FirstOrDefault();
                if (evaluationSetting != null)
                {
                    foreach (var evaluation in evaluationSetting.EvaluationDescriptions)
                    {
                        var result = evaluation.Result;
                        if (result != null)
                        {
                            var resultGraphNode = newResultGraph[result.ResultID];
                            if (resultGraphNode != null)
                            {
                                result.GlobalResultId = resultGraphNode.Result.GlobalResultId;
                            }
                        }
                    }
                }

                var viewSetting = productDefinition.Current.ProductParts.OfType<ProductViewSetting>().FirstOrDefault();
                if (viewSetting != null)
                {
                    foreach (var result in viewSetting.ViewSettings.SelectMany(x => x.ViewItemSettings).SelectMany(x => x.GetResultOrResults()))
                    {
                        var resultGraphNode = newResultGraph[result.ResultID];
                        if (resultGraphNode != null)
                        {
                            result.GlobalResultId = resultGraphNode.Result.GlobalResultId;
                        }
                    }
                }
            }
        }

        private void InvokeAvailableResultsChanged()
        {
            if (List?.Items != null)
            {
                // Each item is cast to ProductPageStepViewModelBase; the cast throws at runtime
                // for an item of any other type.
                foreach (var step in List.Items.Cast<ProductPageStepViewModelBase>())
                {
                    step.OnAvailableResultsChanged();
                }
            }
        }

        private class OutputResultDefinitionEqualityComparer : IEqualityComparer<OutputResultDefinition>
        {
            /// <summary>
            /// Equality is decided by the Output values; SequenceEqual in the AvailableOutputs
            /// setter uses only this method.
            /// </summary>
            public bool Equals(OutputResultDefinition x, OutputResultDefinition y)
            {
                return x.Output.Equals(y.Output);
            }

            public int GetHashCode(OutputResultDefinition obj)
            {
                return obj.GetHashCode();
            }
        }
    }
}
