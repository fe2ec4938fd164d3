/*
 * Sort modes with explicit values, from None (0) through Descending (3).
 */
namespace Callania.Rendering.Wpf.Util;

public enum SortOrder
{
    None = 0,
    Sorted = 1,
    Ascending = 2,
    Descending = 3,
}
