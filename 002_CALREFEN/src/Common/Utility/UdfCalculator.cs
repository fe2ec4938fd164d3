// ReSharper disable once CheckNamespace
namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// The values are not continuous; the number is the sub-format code, so members must keep their
    /// values.
    /// </summary>
    public enum AspectSubFormat
    {
        Unknown = -1,
        InterpolatedX = 0,
        XyData = 1,
        Standard = 4,
        StandardAj = 5,
        AppendedDataY = 10,
        // Spectra of one type stored in the smaller type of their values.
        Downcast = 20,
        RemissionReference = 21,
    }

    /// <summary>
    /// Values are stored numerically; do not renumber them.
    /// </summary>
    public enum AspectExportTimeFormat
    {
        Standard = 0,
        WithMilliSeconds = 1,
        Iso8601 = 2
    }
}
