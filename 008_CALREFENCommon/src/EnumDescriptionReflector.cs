using System;
using System.Collections.Generic;
using System.ComponentModel;
using CALREFEN.Babel;

namespace CALREFEN.Common
{
    /// <summary>
    /// Static helpers that map enum members to their DescriptionAttribute text and back. A member
    /// without the attribute is represented by its name, so undecorated members still get a usable
    /// string.
    /// </summary>
    public class EnumDescriptionReflector
    {
        /// <summary>
        ///  This method returns the description attribute if specified upon any enum value.
        /// </summary>
        /// <param name="value">An enum value</param>
        /// <returns>The description as specified in the attributes. If not specified, it returns the enum at least</returns>
        public static string GetDescription(Enum value)
        {
            // The attribute is looked up on the field named by ToString(), so it must be placed on
            // the enum member itself.
            var attribute = Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute)) as DescriptionAttribute;
            if (attribute != null)
            {
                return attribute.Description;
            }

            return value.ToString();
        }

        /// <summary>
        /// The description of a value of the enum type T, as <see cref="GetDescription(Enum)"/> gives it.
        /// </summary>
        public static string GetDescription<T>(T value) where T : struct, IConvertible
        {
            return GetDescription((Enum)(object)value);
        }

        /// <summary>
        ///  This method returns the (localized or non-localized) description attribute if specified upon any enum value.
        /// </summary>
        /// <param name="value">An enum value</param>
        /// <param name="unlocalized">Flag that specifies if the (unlocalized) non-localized description has to be returned.</param>
        /// <returns>The description as specified in the attributes. If not specified, it returns the enum at least</returns>
        public static string GetDescription(object value, bool unlocalized)
        {
            var attribute = Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute)) as DescriptionAttribute;
            var localizedDescriptionAttribute = attribute as LocalizedDescriptionAttribute;
            // Both conditions must hold for the non-localized text; in every other case the plain
            // Description, or else the name, is returned.
            if (localizedDescriptionAttribute != null & unlocalized)
            {
                return localizedDescriptionAttribute.NonLocalizedDescription;
            }

            if (attribute != null)
            {
                return attribute.Description;
            }

            return value.ToString();
        }

        /// <summary>
        /// This method returns an enum value by description.
        /// If the description is not unique or does not exist, the default enum will be returned.
        /// </summary>
        /// <typeparam name="TType">The enum type for which the enum value should be retrieved</typeparam>
        /// <param name="description">The description to find the enum value for</param>
        /// <returns>The corespondent enum value for the specified description</returns>
        public static TType GetEnumFromDescription<TType>(string description)
        {
            // TType must be an enum type, otherwise Enum.GetValues throws ArgumentException. The
            // comparison is ordinal and case-sensitive, and the first matching member in GetValues
            // order wins.
            foreach (var value in Enum.GetValues(typeof(TType)))
            {
                if (GetDescription((Enum)value).Equals(description))
                {
                    return (TType)Enum.Parse(typeof(TType), value.ToString());
                }
            }

            // No match gives the zero value of TType, which cannot be told apart from a real match
            // on a member whose value is 0.
            return default(TType);
        }

        /// <summary>
        /// This method returns a list of all descriptions for a given enum type.
        /// </summary>
        /// <typeparam name="TType">The enum type for which the descriptions should be retrieved</typeparam>
        /// <returns>All descriptions of the enum values</returns>
        public static string[] GetDescriptions<TType>()
        {
            var result = new List<string>();

            // One entry per member in GetValues order, so positions line up with
            // Enum.GetValues(typeof(TType)).
            foreach (var value in Enum.GetValues(typeof(TType)))
            {
                result.Add(GetDescription((Enum)value));
            }

            return result.ToArray();
        }
    }
}
