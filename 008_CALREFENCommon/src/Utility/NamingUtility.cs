/*
 * Picks a name not yet in a list by appending a counter in parentheses. Trimmed user input goes
 * through the same step, and a fallback name is used when nothing is left after trimming.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Common.Utility
{
    public static class NamingUtility
    {
        public static string EnsureUniqueName(string preferredName, IEnumerable<string> existingNames)
        {
            // Materializes the sequence once so the repeated Contains checks do not re-enumerate
            // it.
            var existingNamesCollection = existingNames as string[] ?? existingNames.ToArray();
            if (!existingNamesCollection.Contains(preferredName))
                return preferredName;

            // Example: with "Item" and "Item (2)" taken, the loop returns "Item (3)".
            for (int i = 2; i < int.MaxValue; i++)
            {
                string uniqueName = $"{preferredName} ({i})";
                if (!existingNamesCollection.Contains(uniqueName))
                    return uniqueName;
            }

            throw new OverflowException($"Too many names basing on preferred name '{preferredName}' already existing.");
        }

        public static string CoerceTrimmedUniqueName(string input, string fallbackName, IEnumerable<string> existingNames)
        {
            // Only spaces are trimmed, and the fallback name is returned without a uniqueness
            // check.
            string trimmed = input?.Trim(' ');

            if (string.IsNullOrEmpty(trimmed))
                return fallbackName;

            return EnsureUniqueName(trimmed, existingNames);
        }

    }

}
