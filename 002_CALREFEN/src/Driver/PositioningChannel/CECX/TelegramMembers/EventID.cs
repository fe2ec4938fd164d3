namespace CALREFEN.Driver.PositioningChannel.CECX.TelegramMembers
{
	/// <summary>
	/// EventID
	/// </summary>
	public enum EventId : short
	{
        /// <summary>
        /// None.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Calls OnRunStarted.
        /// </summary>
        RunStarted = 0x01,

        /// <summary>
        /// Calls OnRunFinished.
        /// </summary>
        RunFinished = 0x02,

        /// <summary>
        /// Calls OnRunAborted.
        /// </summary>
        RunAborted = 0x03,

		/// <summary>
		/// Calls OnActionPositionReached.
		/// </summary>
		ActionPositionReached = 0x04,

		/// <summary>
		/// Calls OnAxisPositionReached
		/// </summary>
		AxisPositionReached = 0x05
	}
}
