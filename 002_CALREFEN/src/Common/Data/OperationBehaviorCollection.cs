/*
 * A ComponentCollection of SpectralOperationBehavior values, built either empty or from an
 * existing sequence handed to the base constructor.
 */
namespace CALREFEN.Common.Data
{
    using System.Collections.Generic;

    using CALREFEN.Common.Constants;

    public class OperationBehaviorCollection : ComponentCollection<SpectralOperationBehavior>
    {
        public OperationBehaviorCollection()
        {
        }

        public OperationBehaviorCollection(IEnumerable<SpectralOperationBehavior> components)
            : base(components)
        {
        }
    }
}
