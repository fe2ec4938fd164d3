/*
 * Turns an enum value into display text, using the text of a DescriptionAttribute on the value's
 * field when one is present and the value's name otherwise.
 */
using System;

namespace RalsaRo.CAN.Core
{
    internal static class EnumExtensions
    {
        internal static string ToDescription(this Enum me)
        {
            string result = me.ToString();

            var descriptions = me.GetType().GetField(result).GetCustomAttributes(typeof (System.ComponentModel.DescriptionAttribute), false);

            // Only the first attribute found is used, and the false argument keeps inherited
            // attributes out of the search.
            if (descriptions.Length > 0)
            {
                result = ((System.ComponentModel.DescriptionAttribute) descriptions[0]).Description;
            }

            return result;
        }
    }
}
