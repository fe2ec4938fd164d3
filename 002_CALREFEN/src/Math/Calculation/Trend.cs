/*
 * Holds a series of trend elements together with the ResultType declared for all of them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CALREFEN.Math.Calculation
{
    [DataContract]
    public class Trend
    {
        #region Constructors

        public Trend(ResultType elementType)
        {
            ElementType = elementType;
            Elements = new TrendElementCollection();
        }

        public Trend(ResultType elementType, int capacity)
        {
            ElementType = elementType;
            Elements = new TrendElementCollection(capacity);
        }

        /// <summary>
        /// The list constructor copies the given elements, so later changes to the source sequence
        /// are not reflected.
        /// </summary>
        public Trend(ResultType elementType, IEnumerable<TrendElement> elements)
        {
            ElementType = elementType;
            Elements = new TrendElementCollection(elements);
        }

        /// <summary>
        /// Leaves ElementType at its default and Elements null; only derived classes can call it.
        /// </summary>
        protected Trend()
        {
        }

        #endregion

        #region Public Properties

        [DataMember()]
        public ResultType ElementType { get; set; }

        [DataMember()]
        public TrendElementCollection Elements { get; set; }

        #endregion
    }
}
