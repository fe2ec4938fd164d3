/*
 * Looks up composable types: all of them, by kind, by name, or by both.
 */
namespace CALREFEN.Composables
{
    public interface IComposableTypeProvider
    {
        IComposableType GetType(ComposableKind kind, string name);
        IComposableType[] GetTypes();
        IComposableType[] GetTypes(ComposableKind kind);
        IComposableType[] GetTypes(string name);
    }
}
