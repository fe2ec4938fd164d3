using System.IO;
using System.Reflection;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Helpers on the program's assemblies.
    /// </summary>
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Full path of the program's entry assembly (of the calling assembly where there is none) without its extension.
        /// </summary>
        public static string GetEntryAssemblyPathWithoutExtension()
        {
            var location = (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).Location;
            return Path.Combine(Path.GetDirectoryName(location) ?? string.Empty, Path.GetFileNameWithoutExtension(location));
        }
    }
}
