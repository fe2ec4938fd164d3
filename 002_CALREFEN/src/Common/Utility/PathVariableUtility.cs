/*
 * Reads and edits the PATH environment variable of the running process as a semicolon-separated
 * list, adding an entry only when absent and removing one only when present.
 */
using System.Linq;

namespace CALREFEN.Common.Utility
{
    public static class PathVariableUtility
    {
        private const string PathVariableName = "PATH";
        private const char PathVariableSeparator = ';';

        public static string Get()
        {
            return System.Environment.GetEnvironmentVariable(PathVariableName);
        }

        public static void Set(string value)
        {
            System.Environment.SetEnvironmentVariable(PathVariableName, value);
        }

        public static string[] GetPaths()
        {
            var paths = Get().Split(PathVariableSeparator);
            return paths;
        }

        public static bool ContainsPath(string path)
        {
            // Entries are compared whole and case-sensitively, with no trimming of spaces or
            // trailing separators.
            return GetPaths().Contains(path);
        }

        public static void AddPath(string path)
        {
            if (ContainsPath(path))
            {
                return;
            }

            // Appends at the end, e.g. "A;B" plus "C" gives "A;B;C".
            Set(Get() + PathVariableSeparator + path);
        }

        public static void DeletePath(string path)
        {
            if (!ContainsPath(path))
            {
                return;
            }

            var paths = GetPaths().ToList();
            var index = paths.IndexOf(path);
            // Only the first matching entry is removed, so any duplicate of it stays.
            paths.RemoveAt(index);
            Set(string.Join(PathVariableSeparator.ToString(), paths));
        }
    }
}
