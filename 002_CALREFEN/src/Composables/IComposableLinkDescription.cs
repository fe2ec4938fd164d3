/*
 * Describes a link slot: its kind, compatible names, sort order and allowed item count range.
 */
namespace CALREFEN.Composables
{
    public interface IComposableLinkDescription
    {
        ComposableKind Kind { get; }
        string[] CompatibleNames { get; }
        int SortOrder { get; }
        int MinimumItemCount { get; }
        int MaximumItemCount { get; }
    }
}
