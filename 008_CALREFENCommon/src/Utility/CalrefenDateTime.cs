/*
 * Supplies the current local and UTC time shifted by one settable Offset shared process-wide, so
 * all callers see the same adjusted clock.
 */
using System;
namespace CALREFEN.Common.Utility
{
    public abstract class CalrefenDateTime
    {
        public static DateTime Now => DateTime.Now + Offset;
        public static DateTime UtcNow => DateTime.UtcNow + Offset;
        public static TimeSpan Offset { get; set; }
        public static void Sync()
        {

        }
        public static readonly DateTime MinValueUtc = new DateTime(0, DateTimeKind.Utc);
    }

}
