/*
 * Builds a flat list of IResult items from single results or whole ResultCollections, with each
 * Add done under a lock. Adding a single result always appends it. Adding a ResultCollection skips
 * any item the list already contains.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CALREFEN.Math.Calculation
{
    [DataContract]
    public class ResultCluster
    {
        [DataMember] 
        private readonly IList<IResult> _flatList;
        [DataMember] 
        private readonly object _addResultSyncRoot = new object();

        public ResultCluster()
        {
            _flatList = new List<IResult>();
        }

        public ResultCluster(params IResult[] results) : this()
        {
            foreach (var item in results)
                Add(item);
        }

        public ResultCluster(IEnumerable<IResult> results) : this()
        {
            foreach (var item in results)
                Add(item);
        }

        public void Add(IResult result)
        {
            // The lock is a private object, so only Add calls are serialized against each other.
            lock (_addResultSyncRoot)
            {
                _flatList.Add(result);
            }
        }

        public void Add(ResultCollection collection)
        {
            lock (_addResultSyncRoot)
            {
                foreach (var result in collection)
                {
                    // This check also drops repeats within the same collection. The scan is linear
                    // for each item added.
                    if (!_flatList.Contains(result))
                        _flatList.Add(result);
                }
            }
        }

        public IEnumerable<IResult> Results
        {
            // Hands out the live list rather than a copy, so later Add calls show through it.
            get { return _flatList; }
        }
    }
}
