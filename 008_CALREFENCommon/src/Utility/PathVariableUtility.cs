using System;
using System.Linq;

namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// Helpers for the PATH variable
    /// </summary>
    public static class PathVariableUtility
    {
        private const string PathVariableName = "PATH";
        /// <summary>
        /// Semicolon is the Windows PATH separator.
        /// </summary>
        private const char PathVariableSeparator = ';';

        /// <summary>
        /// Get the environment variable PATH
        /// </summary>
        public static string Get()
        {
            // The two-argument environment calls act on the current process only. Child processes
            // started afterwards inherit the change.
            return Environment.GetEnvironmentVariable(PathVariableName);
        }

        /// <summary>
        /// Set the environment variable PATH
        /// </summary>
        public static void Set(string value)
        {
            Environment.SetEnvironmentVariable(PathVariableName, value);
        }

        /// <summary>
        /// Get a string[] of all paths configured in PATH
        /// </summary>
        public static string[] GetPaths()
        {
            // Entries are compared as exact strings, so case, trailing slashes and spaces all
            // count as differences.
            return Get().Split(PathVariableSeparator);
        }
        
        /// <summary>
        /// Checks if the system PATH contains a certain path
        /// </summary>
        /// <returns>True if path is present in PATH, false otherwise</returns>
        public static bool ContainsPath(string path)
        {
            return GetPaths().Contains(path);
        }

        /// <summary>
        /// Adds the given path to PATH
        /// </summary>
        public static void AddPath(string path)
        {
            if (ContainsPath(path))
                return;
            
            // The new entry goes last, so it is searched after all existing ones.
            Set(Get() + PathVariableSeparator + path);
        }

        /// <summary>
        /// deletes path from PATH
        /// </summary>
        public static void DeletePath(string path)
        {
            if (!ContainsPath(path))
                return;
            
            var paths = GetPaths().ToList();
            // Only the first matching entry is removed. Later duplicates stay.
            var index = paths.IndexOf(path);
            paths.RemoveAt(index);
            
            Set((string.Join(PathVariableSeparator.ToString(), paths)));
        }
    }
}
