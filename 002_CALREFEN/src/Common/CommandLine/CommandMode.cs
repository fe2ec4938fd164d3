namespace CALREFEN.Common.CommandLine
{
    /// <summary>
    /// ShortAndLongCommandNames is 0 and is what an unset CommandMode means.
    /// </summary>
    internal enum CommandMode
    {
        /// <summary>
        /// All commands are allowed to now have to have "--" prefix in
        /// short or long form.
        /// </summary>
        ShortAndLongCommandNames,

        /// <summary>
        /// Only long commands are allowed, command prefixes are not
        /// required.
        /// </summary>
        LongCommandNamesOnly,

        /// <summary>
        /// Disables command names.  Commands must be exactly the short
        /// name of the command.
        /// </summary>
        ShortCommandNamesOnly
    }
}
