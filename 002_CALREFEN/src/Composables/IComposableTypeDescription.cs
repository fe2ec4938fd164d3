/*
 * Describes a composable type by kind, name, compatible names, display name and whether it is
 * service-mode only.
 */
namespace CALREFEN.Composables
{
    public interface IComposableTypeDescription
    {
        ComposableKind Kind { get; }
        string Name { get; }
        string[] CompatibleNames { get; }
        string DisplayName { get; }
        bool ServiceModeOnly { get; }
    }
}
