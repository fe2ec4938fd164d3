using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CALREFEN.Toolkit.Storage
{
    /// <summary>
    /// The version of an application binary as its cache folder or archive is named:
    /// "Major.Minor.Patch", followed by any suffix (e.g. ".1234" or "-beta").
    /// </summary>
    public class BinaryVersion
    {
        private static readonly Regex VersionPattern = new Regex(@"^(\d+)\.(\d+)\.(\d+)(.*)$");

        public BinaryVersion(int major, int minor, int patch, string suffix = "")
        {
            Major = major;
            Minor = minor;
            Patch = patch;
            Suffix = suffix ?? string.Empty;
        }

        public int Major { get; }

        public int Minor { get; }

        public int Patch { get; }

        public string Suffix { get; }

        public static bool IsValid(string text)
        {
            return text != null && VersionPattern.IsMatch(text);
        }

        /// <summary>
        /// Throws a FormatException for a text that does not start with "Major.Minor.Patch".
        /// </summary>
        public static BinaryVersion Parse(string text)
        {
            var match = text == null ? null : VersionPattern.Match(text);
            if (match == null || !match.Success)
            {
                throw new FormatException($"'{text}' is not a binary version.");
            }

            return new BinaryVersion(int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture),
                int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture),
                int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture),
                match.Groups[4].Value);
        }

        /// <summary>
        /// Compares major, minor and patch in that order; the suffix is ignored.
        /// </summary>
        public int CompareMajorMinorPatchTo(BinaryVersion other)
        {
            var result = Major.CompareTo(other.Major);
            if (result == 0)
            {
                result = Minor.CompareTo(other.Minor);
            }
            if (result == 0)
            {
                result = Patch.CompareTo(other.Patch);
            }
            return result;
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"{Major}.{Minor}.{Patch}{Suffix}");
        }
    }
}
