using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// Reads files embedded as resources in the calling assembly or in this framework's assembly.
    /// </summary>
    public static class ResourceHelper
    {
        /// <summary>
        /// Returns the content of the embedded file whose resource name is, or ends with, the given
        /// name (case ignored); throws FileNotFoundException if no assembly holds it.
        /// </summary>
        public static byte[] ExtractFile(string fileName)
        {
            foreach (var assembly in new[] { Assembly.GetCallingAssembly(), typeof(ResourceHelper).Assembly }.Distinct())
            {
                var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(x =>
                    x.Equals(fileName, StringComparison.OrdinalIgnoreCase) || x.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase));
                if (resourceName == null)
                    continue;
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }

            throw new FileNotFoundException("The embedded file was not found.", fileName);
        }
    }
}
