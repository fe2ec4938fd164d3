namespace CALREFEN.Driver.PositioningChannel.CECX
{
	/// <summary>
	/// The different states this positioning channel can be in during the lifecycle.
	/// </summary>
	public enum CECXState : short
	{
		/// <summary>
		/// Error.
		/// </summary>
		ERROR = -1,

		/// <summary>
		/// Not initialized.
		/// </summary>
		UNINITIALIZED = 0,

		/// <summary>
		/// Position programming active.
		/// </summary>
		POSITIONPROGRAMMING = 1,

		/// <summary>
		/// Initialized.
		/// </summary>
		INITIALIZED = 2,

		/// <summary>
		/// Automatic mode.
		/// </summary>
		AUTOMATIC_MODE = 3,

		/// <summary>
		/// Manual mode.
		/// </summary>
		MANUAL_MODE = 4,

		/// <summary>
		/// Stopped during running start.
		/// </summary>
		STOPPED = 5
	}
}
