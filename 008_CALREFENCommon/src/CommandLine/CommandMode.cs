namespace CALREFEN.Common.CommandLine
{
    /// <summary>
    /// Gets the command mode in use.
    /// </summary>
    public enum CommandMode
    {
        /// <summary>Command mode that allows short and long commands.</summary>
        ShortAndLongCommandNames,

        /// <summary>Command mode that allows long commands only.</summary>
        LongCommandNamesOnly,

        /// <summary>Command mode that allows short commands only.</summary>
        ShortCommandNamesOnly,
        /// <summary>Short and long commands, as <see cref="ShortAndLongCommandNames"/>.</summary>
        All = ShortAndLongCommandNames,
        /// <summary>The commands of an application, short and long names.</summary>
        Application = ShortAndLongCommandNames
    }
}
