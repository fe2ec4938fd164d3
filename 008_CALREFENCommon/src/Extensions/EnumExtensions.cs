using System;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Extension methods for enumeration values.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The member's Description (localized for a LocalizedDescription), or else its name.
        /// </summary>
        public static string ToDescription(this Enum value)
        {
            return EnumDescriptionReflector.GetDescription(value);
        }
    }
}
