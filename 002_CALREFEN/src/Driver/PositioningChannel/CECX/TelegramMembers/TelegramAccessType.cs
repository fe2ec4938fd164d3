namespace CALREFEN.Driver.PositioningChannel.CECX.TelegramMembers
{
    /// <summary>
    /// Elements of this enumeration must be set for every command defined in PLCCommandId.
    /// </summary>
    public enum TelegramAccessType : short
    {
        /// <summary>
        /// Read is 0 and Write is 1, so reordering changes the values.
        /// </summary>
        Read,
        Write
    }
}
