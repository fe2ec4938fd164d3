namespace CALREFEN.Toolkit.Calculation
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents all capabilities of the result processing service for a product.
    /// </summary>
    public class XResultProcessingServiceProductData
    {
        /// <summary>
        /// Keys are calculation indexes. Duplicate indexes in the capabilities make ToDictionary
        /// throw in the constructor.
        /// </summary>
        private readonly Dictionary<int, bool> _canExecuteConcurrentlyByCalculationIndex;
        /// <summary>
        /// Kept separate from the concurrency map, but both are filled from the same list, so both
        /// always have the same keys.
        /// </summary>
        private readonly Dictionary<int, int> _estimatedCostByCalculationIndex;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="calculationServiceCapabilities">The calculation capabilities of the service to check.</param>
        public XResultProcessingServiceProductData(XCalculationServiceProductCalculationCapabilities calculationServiceCapabilities)
        {
            _canExecuteConcurrentlyByCalculationIndex = calculationServiceCapabilities.CalculationCapabilities.ToDictionary(x => x.CalculationIndex, x => x.CanExecuteConcurrently);
            _estimatedCostByCalculationIndex = calculationServiceCapabilities.CalculationCapabilities.ToDictionary(x => x.CalculationIndex, x => x.EstimatedCost);
        }

        /// <summary>
        /// Gets if the specified calculation can be executed in this calculation service.
        /// </summary>
        /// <param name="calculationIndex">Identifies the calculation to check.</param>
        public bool IsCalculationAvailable(int calculationIndex)
        {
            // The concurrency map doubles as the set of supported calculations. A calculation
            // counts as available whatever its concurrency flag is.
            return _canExecuteConcurrentlyByCalculationIndex.ContainsKey(calculationIndex);
        }

        /// <summary>
        /// Gets if the specified calculation can be executed concurrently in this calculation service.
        /// </summary>
        /// <param name="calculationIndex">Identifies the calculation to check.</param>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">Calculation index not found in calculation capabilities.</exception>
        public bool CanExecuteCalculationConcurrently(int calculationIndex)
        {
            return _canExecuteConcurrentlyByCalculationIndex[calculationIndex];
        }

        /// <summary>
        /// Gets the estimated cost for the specified calculation in this calculation service.
        /// </summary>
        /// <param name="calculationIndex">Identifies the calculation to check.</param>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">Calculation index not found in calculation capabilities.</exception>
        public int GetEstimatedCost(int calculationIndex)
        {
            return _estimatedCostByCalculationIndex[calculationIndex];
        }
    }
}
