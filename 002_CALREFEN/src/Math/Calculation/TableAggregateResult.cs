/*
 * Groups calculation results and finds one by its ResultID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CALREFEN.Math.Calculation
{
    [DataContract()]
    public class TableAggregateResult
    {
        [DataMember()]
        public List<IResult> Results { get; set; }

        /// <summary>
        /// Returns the first result whose Info.ResultID matches, or null if none does; Results must
        /// be set first.
        /// </summary>
        public IResult this[Guid resultId]
        {
            get { return Results.FirstOrDefault(r => r.Info.ResultID == resultId); }
        }
    }
}
