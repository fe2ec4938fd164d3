using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;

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

        /// <summary>
        /// The member's Description, or else its name.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            return EnumDescriptionReflector.GetDescription(value);
        }

        /// <summary>
        /// The member's Description; the non-localized text of a LocalizedDescription when <paramref name="unlocalized"/> is set.
        /// </summary>
        public static string GetDescription(this Enum value, bool unlocalized)
        {
            return EnumDescriptionReflector.GetDescription(value, unlocalized);
        }

        /// <summary>
        /// The member's unlocalized description (its resource key, or else its name) as a text localized when shown.
        /// </summary>
        public static LocalizableText ToLocalizableText(this Enum value)
        {
            return EnumDescriptionReflector.GetDescription(value, true).ToLocalizableText();
        }

        /// <summary>
        /// Every defined member of the value's enum type whose bits are all set in the value, each
        /// value once; a zero member (e.g. None) is left out, so a value without bits gives none.
        /// </summary>
        public static IEnumerable<Enum> GetFlags(this Enum value)
        {
            return Enum.GetValues(value.GetType()).Cast<Enum>().Distinct().Where(flag => Convert.ToDecimal(flag) != 0 && value.HasFlag(flag));
        }

        /// <summary>
        /// The value with the bits of <paramref name="flags"/> cleared.
        /// </summary>
        public static T RemoveFlags<T>(this T value, T flags) where T : struct, Enum
        {
            ulong bits = Convert.ToUInt64(value) & ~Convert.ToUInt64(flags);
            return (T)Enum.ToObject(typeof(T), bits);
        }
    }
}
