/*
 * Tests a TimeSpan for exact equality with TimeSpan.Zero; negative spans are not zero.
 */
using System;

namespace CALREFEN.UI.WPF.Extensions;

internal static class TimeSpanExtensions
{
    internal static bool IsZero(this TimeSpan timeSpan)
    {
        return timeSpan == TimeSpan.Zero;
    }
}
