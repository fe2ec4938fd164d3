using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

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

        /// <summary>
        /// The names of the resources the build packs into the assembly's "&lt;name&gt;.g.resources" (its
        /// compiled XAML, images, themes, data files), lower case as stored there; empty where it has none.
        /// </summary>
        public static string[] GetResourceNames(this Assembly assembly)
        {
            using var stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources");
            if (stream == null)
                return new string[0];
            using var reader = new ResourceReader(stream);
            return reader.Cast<DictionaryEntry>().Select(x => (string)x.Key).ToArray();
        }
    }
}
