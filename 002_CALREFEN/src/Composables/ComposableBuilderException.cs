/*
 * Exception thrown when the builder cannot create a composable, optionally carrying the failing
 * configuration's ID.
 */
using System;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Composables
{
    [Serializable]
    public class ComposableBuilderException : DataServiceException
    {
        public ComposableBuilderException(string reason)
            : base(reason)
        {
        }

        public ComposableBuilderException(string reason, Guid guid)
            : base(reason, guid, null)
        {
        }
    }
}
