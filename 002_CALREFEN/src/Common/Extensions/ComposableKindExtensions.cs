using System.Linq;
using CALREFEN.Composables;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Filters composable types by name masks supporting a leading and/or trailing "*".
    /// </summary>
    public static class ComposableKindExtensions
    {
        /// <summary>
        /// Returns composable types
        /// </summary>
        /// <param name="nameIncludeFilter">Only return types matching any of the filters</param>
        /// <param name="nameExcludeFilter">Does take precedence over the include filters</param>
        public static IComposableType[] GetTypes(this ComposableKind kind, IComposableTypeProvider typeProvider, string[] nameIncludeFilter = null, string[] nameExcludeFilter = null)
        {
            var filteredTypes = typeProvider.GetTypes(kind);
            filteredTypes = IncludeComposableTypes(filteredTypes, nameIncludeFilter);
            filteredTypes = ExcludeComposableTypes(filteredTypes, nameExcludeFilter);
            // Exclusion runs after inclusion, so a name matched by both filters is dropped.
            return filteredTypes;
        }

        /// <summary>
        /// Includes composable types if any element matches any of the provided masks
        /// </summary>
        private static IComposableType[] IncludeComposableTypes(IComposableType[] availableTypes, string[] nameIncludeFilter)
        {
            // If there is no filter we just return the already filtered
            if ((nameIncludeFilter?.Length ?? 0) == 0) return availableTypes;

            return availableTypes
                .Where(x => nameIncludeFilter.Any(mask => IsKeyMatching(x.Name, mask)))
                .ToArray();
        }

        /// <summary>
        /// Excludes all composable types that are matching any of the provided masks
        /// </summary>
        private static IComposableType[] ExcludeComposableTypes(IComposableType[] availableTypes, string[] nameExcludeFilter)
        {
            // If there is no filter we just return the already filtered
            if ((nameExcludeFilter?.Length ?? 0) == 0) return availableTypes;

            return availableTypes
                .Where(x => !nameExcludeFilter.Any(mask => IsKeyMatching(x.Name, mask)))
                .ToArray();
        }

        /// <summary>
        /// Matches one name against a mask: "*X*" contains, "*X" ends with, "X*" starts with,
        /// otherwise equal.
        /// </summary>
        private static bool IsKeyMatching(string key, string mask)
        {
            if (mask.StartsWith("*")) // *ET24
            {
                if (mask.Length > 1 && mask.EndsWith("*")) // *ET24*
                {
                    // For "*ET24*" the inner text "ET24" is searched; a mask of just "*" is handled
                    // below as an empty suffix and matches every name.
                    var keyToSearch = mask.Substring(1, mask.Length - 2);
                    return key.Contains(keyToSearch, System.StringComparison.InvariantCultureIgnoreCase);
                }

                // *ET24
                var keyEndToSearch = mask.Substring(1, mask.Length - 1);
                return key.EndsWith(keyEndToSearch, System.StringComparison.InvariantCultureIgnoreCase);
            }

            if (mask.EndsWith("*")) // ET24*
            {
                var keyStartToSearch = mask.Substring(0, mask.Length - 1);
                return key.StartsWith(keyStartToSearch, System.StringComparison.InvariantCultureIgnoreCase);
            }

            // ET24
            return string.Compare(key, mask, System.StringComparison.InvariantCultureIgnoreCase) == 0;
        }
    }
}
