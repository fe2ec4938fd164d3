using System.Linq;

namespace CALREFEN.Common.Utility
{
    public static class NamingUtility
    {
        /// <summary>
        /// Returns preferredName if unused, else the first free "name (n)" counting from n = 2.
        /// With "Scan" and "Scan (2)" taken this gives "Scan (3)". Matching is exact and
        /// case-sensitive.
        /// </summary>
        public static string EnsureUniqueName(string preferredName, System.Collections.Generic.IEnumerable<string> existingNames)
        {
            // Enumerates the names once, so the repeated Contains calls don't walk a lazy sequence
            // again.
            var existingNamesArray = (existingNames as string[] ?? existingNames.ToArray());
            if (!existingNamesArray.Contains(preferredName))
            {
                return preferredName;
            }

            for (var counter = 2; counter < int.MaxValue; counter++)
            {
                var currentName = $@"{preferredName} ({counter})";
                if (!existingNamesArray.Contains(currentName))
                {
                    return currentName;
                }
            }

            throw new System.OverflowException($"Too many names basing on preferred name '{preferredName}' already existing.");
        }

        /// <summary>
        /// Returns a new name which is equal to the <paramref name="input"/> but
        /// with a trim operation applied. If the result of the trim operation
        /// is empty, a <paramref name="fallbackName"/> is used.
        /// In case the resulting name is already used as per
        /// <paramref name="existingNames"/> the name is tweaked by adding a
        /// postfix so the resulting name is unique.
        /// </summary>
        /// <param name="input">Input name</param>
        /// <param name="fallbackName">Fallback name in case input is empty</param>
        /// <param name="existingNames">Names already existing</param>
        public static string CoerceTrimmedUniqueName(
                string input,
                string fallbackName,
                System.Collections.Generic.IEnumerable<string> existingNames)
        {
            // Only spaces are trimmed, so tabs and line breaks stay. A null input takes the
            // fallback.
            var postTrimmedName = input?.Trim(' ');
            if (string.IsNullOrEmpty(postTrimmedName))
            {
                // The fallback is returned as given and is not made unique.
                return fallbackName;
            }
            else
            {
                return EnsureUniqueName(postTrimmedName, existingNames);
            }
        }
    }
}
