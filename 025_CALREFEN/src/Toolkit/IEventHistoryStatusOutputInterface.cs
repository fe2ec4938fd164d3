namespace CALREFEN.Toolkit
{
	using CALREFEN.Common.Logging;

	/// <summary>
	/// Statuuses signaling event history status.
	/// </summary>
	public interface IEventHistoryStatusOutputInterface
	{
		#region Methods

		/// <summary>
		/// Signals the count of unacknowledged events of the specified level.
		/// </summary>
		/// <param name="logLevel">The status level.</param>
		/// <param name="count">The count of unacknowledged events of the specified level.</param>
		void SignalUnackknowledgedEventCount( LogLevel logLevel, int count );

		#endregion
	}
}
