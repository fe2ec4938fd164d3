using System.Collections.Generic;
using System.Runtime.Serialization;
using CALREFEN.Common.Data;

namespace CALREFEN.Common
{
    /// <summary>
    /// Serialized as a collection. Elements are typed as IInputRequest, so the concrete request
    /// types must be known to the data contract serializer to be read back.
    /// </summary>
    [CollectionDataContract]
    public class InputRequestCollection : ComponentCollection<IInputRequest>
    {   
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentCollection&lt;IInputRequest&gt;"/>
        /// class that is empty and has the default initial capacity.
        /// </summary>
        public InputRequestCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentCollection&lt;IInputRequest&gt;"/> 
        /// class that contains elements copied from the specified collection and has sufficient capacity to accommodate the number of elements copied.
        /// </summary>
        /// <param name="components">The collection whose elements are copied to the new list.</param>
        public InputRequestCollection(IEnumerable<IInputRequest> components)
            : base(components)
        {
        }
        #endregion //Construction
    }
}
