using System.IO;
using System.Linq;

namespace Tool.TestCenter.Core.FileInfo32
{
    /// <summary>
    /// Name and attributes of a file found by a folder search.
    /// </summary>
    public class FastFileInfo
    {
        public FastFileInfo(string fullName)
        {
            FullName = fullName;
            Attributes = File.GetAttributes(fullName);
        }

        public string FullName { get; }

        public FileAttributes Attributes { get; }

        /// <summary>
        /// Lists the files of a folder that match the search pattern.
        /// </summary>
        public static IEnumerable<FastFileInfo> EnumerateFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.EnumerateFiles(path, searchPattern, searchOption).Select(x => new FastFileInfo(x));
        }
    }
}
