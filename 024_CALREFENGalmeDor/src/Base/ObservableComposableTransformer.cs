/*
 * Specializes the UI element transformer for ObservableComposable sources, passing the source,
 * projection and optional filter straight to the base.
 */
using System;
using System.Collections;
using CALREFEN.UI.WPF;

namespace CALREFEN.GalmeDor.Base
{
    public class ObservableComposableTransformer<TTarget> : ElementTransformer<ObservableComposable, TTarget>
    {
        public ObservableComposableTransformer(IEnumerable source,
            Func<ObservableComposable, TTarget> transformFunction,
            Predicate<ObservableComposable> filterFunction = null)
            : base(source, transformFunction, filterFunction)
        {}
    }
}
