/*
 * Holds a composable store together with a type provider for view models that need both, and its
 * constructor throws ArgumentNullException if either one is null.
 */
using System;
using CALREFEN.Composables;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class ComposableUtilities
    {
        public readonly IComposable Store;
        public readonly IComposableTypeProvider Builder;

        public ComposableUtilities(IComposable store, IComposableTypeProvider builder)
        {
            if (store == null)
                throw new ArgumentNullException("store");
            if (builder == null)
                throw new ArgumentNullException("builder");
            Store = store;
            Builder = builder;
        }
    }
}
