/*
 * Holds calculations and finds them by calculation type or by an input result they consume.
 * Lookups by input go through a private cache keyed by result ID. Each cached list stays as first
 * built, even if the collection or a calculation's inputs change later.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Calculation collection.
    /// </summary>
    [CollectionDataContract]
    public class CalculationCollection: ComponentCollection<ICalculation>
    {
        /// <summary>
        /// Gets the calculation by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Calculation.</returns>
        public ICalculation GetByName(string name)
        {
            // Matches CalculationType, not Name, and returns null when nothing matches.
            return this.FirstOrDefault(calculation => calculation.CalculationType.Equals(name));
        }

        private readonly ConcurrentDictionary<System.Guid, List<ICalculation>> _cache = new ConcurrentDictionary<System.Guid, List<ICalculation>>();
        /// <summary>
        /// Gets the calculations for a given input result.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>List of calculations.</returns>
        public List<ICalculation> GetCalculationsForInput(IResult input)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }
            // GetOrAdd runs the search only for an ID not yet cached. Concurrent first calls may
            // each search, but only one list is stored and returned.
            return _cache.GetOrAdd(input.Info.ResultID, SearchsCalculationsForInput);
        }

        private List<ICalculation> SearchsCalculationsForInput(System.Guid guid)
        {
            List<ICalculation> result = new List<ICalculation>();
            foreach (var calc in this)
            {
                // Inputs with no bound Output never match.
                if (calc.Inputs.Any(x => x.Output != null && x.Output.ResultID.Equals(guid)))
                {
                    result.Add(calc);
                }
            }
            return result;
        }
    }
}
