/*
 * Wraps one value as an action parameter, exposing it typed as TType and, through the non-generic
 * interface, as object.
 */
using CALREFEN.Common.Data;

namespace CALREFEN.Composables.Action
{
    public class ComposableActionParameter<TType>
        : IComposableActionParameter<TType>, IComposableActionParameter
    {
        public ComposableActionParameter(TType value)
        {
            Value = value;
        }

        object IComposableActionParameter.Value
        {
            get { return Value; }
        }

        public TType Value { get; }
    }
}
