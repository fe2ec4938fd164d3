using System.Security.Principal;

namespace EvraFen.Utilities
{
    /// <summary>
    /// Provides helper methods for getting identity data
    /// </summary>
    public static class IdentityExtensions
    {
        /// <summary>
        /// Gets the Zenlelio ID (without domain prefix like SYSATEC).
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <returns>The Zenlelio ID as upper case.</returns>
        public static string GetZenlelioId(this IIdentity identity)
        {
            // ToUpper runs first, so the prefix is removed whatever its case; a null Name gives
            // null.
            return identity.Name?.ToUpper().Replace("SYSATEC\\", string.Empty);
        }
    }
}
