/*
 * Immutable record of a binary's localizable name, its version and whether it is cached; only code
 * in the same assembly can construct one.
 */
using JetBrains.Annotations;
using CALREFEN.Babel;
using CALREFEN.Toolkit.Storage;

namespace CALREFEN.UI.WPF.Base
{
    public class BinaryInfo
    {
        [NotNull]
        public LazyLocalizationString Name { get; }
        [NotNull]
        public BinaryVersion Version { get; }
        public bool Cached { get; }

        internal BinaryInfo(LazyLocalizationString name, BinaryVersion version, bool cached)
        {
            Name = name;
            Version = version;
            Cached = cached;
        }
    }
}
