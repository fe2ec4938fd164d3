using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Read-only entity component collection.
    /// </summary>
    public abstract class ReadOnlyComponentCollection<Type> : ReadOnlyCollection<Type>
    {
        #region ctor
        /// <summary>
        /// Wraps a collection of components. 
        /// </summary>
        /// <param name="list">The collection to wrap. It can be thought of as the backing collection</param>
        protected ReadOnlyComponentCollection(IList<Type> list)
            : base(list)
        { }
        #endregion

        #region public methods
        /// <summary>
        /// Covert the collection to array.
        /// </summary>
        /// <returns></returns>
        public Type[] ToArray()
        {
            // Returns a snapshot that does not follow later changes to the backing list.
            return Enumerable.ToArray(this);
        }
        #endregion
    }
}
