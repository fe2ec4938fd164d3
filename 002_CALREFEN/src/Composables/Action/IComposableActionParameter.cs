/*
 * Wraps an action argument; the generic form hides the object-typed Value with a typed getter and
 * is covariant.
 */
namespace CALREFEN.Composables.Action
{
    public interface IComposableActionParameter
    {
        object Value { get; }
    }

    public interface IComposableActionParameter<out TType> : IComposableActionParameter
    {
        TType Value { get; }
    }
}
