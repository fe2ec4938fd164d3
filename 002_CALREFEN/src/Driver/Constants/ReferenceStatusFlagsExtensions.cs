using CALREFEN.Common.Constants;

namespace CALREFEN.Driver.Constants
{
    /// <summary>
    /// Provides helper methods for working with static reference status flags.
    /// </summary>
    public static class ReferenceStatusFlagsExtensions
    {
        /// <summary>
        /// Converts the <see cref="ReferenceStatusFlags"/> to the correct <see cref="ResistanceStatusFlags"/>.
        /// </summary>
        /// <param name="flags">The flags to be converted.</param>
        /// <returns>The corresponding ResistanceStatusFlags.</returns>
        public static ResistanceStatusFlags ToResistanceStatusFlags(this ReferenceStatusFlags flags)
        {
            ResistanceStatusFlags result = ResistanceStatusFlags.None;

            // A missing value sets ResistanceWarning, while a too-old value sets only WarningFlag;
            // both add MinimumExternalWarning.
            if (flags.HasFlag(ReferenceStatusFlags.Reference_MissingExternalMin))
            {
                result |= ResistanceStatusFlags.ResistanceWarning | ResistanceStatusFlags.MinimumExternalWarning;
            }

            if (flags.HasFlag(ReferenceStatusFlags.Reference_TooOldExternalMin))
            {
                result |= ResistanceStatusFlags.WarningFlag | ResistanceStatusFlags.MinimumExternalWarning;
            }

            return result;
        }
    }
}
