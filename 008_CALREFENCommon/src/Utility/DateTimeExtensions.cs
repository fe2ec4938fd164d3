using System;

namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// Extension methods for <see cref="DateTime"/>.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The time as a sortable text usable in file names; see <see cref="FileSystemUtility.GetFileTimestampString(DateTime)"/>.
        /// </summary>
        public static string GetFileTimestampString(this DateTime dateTime)
        {
            return FileSystemUtility.GetFileTimestampString(dateTime);
        }
    }
}
