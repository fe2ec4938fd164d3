namespace CALREFEN.Driver.PositioningChannel.CECX
{
	/// <summary>
	/// The different states this positioning channel can be in during the lifecycle.
	/// </summary>
	public enum CECXStateRequest : short
	{
		/// <summary>
		/// None
		/// </summary>
		NONE = -1,

		/// <summary>
		/// Request Uninitialized State
		/// </summary>
		GOTO_UNINITIALIZED = 0,

		/// <summary>
		/// Request Programming State
		/// </summary>
		GOTO_POSITIONPROGRAMMING = 1,

		/// <summary>
		/// Request Initialized State
		/// </summary>
		GOTO_INITIALIZED = 2,

		/// <summary>
		/// Request Automatic Mode State
		/// </summary>
		GOTO_AUTOMATIC_MODE = 3,

		/// <summary>
		/// Request Manual Mode State
		/// </summary>
		GOTO_MANUAL_MODE = 4,

		/// <summary>
		/// Request Stopped State
		/// </summary>
		GOTO_STOPPED = 5
	}
}
