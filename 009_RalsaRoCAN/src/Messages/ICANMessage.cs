namespace RalsaRo.CAN.Messages
{
	/// <summary>
	/// Interface for a standard CAN message.
	/// </summary>
	public interface ICANMessage
	{
		/// <summary>
		/// Gets the priority of the message.
		/// </summary>
		byte Priority { get; }

		/// <summary>
		/// Gets the PGN of the message.
		/// </summary>
		uint PGN { get; }

		/// <summary>
		/// Gets the source of the message.
		/// </summary>
		byte Source { get; }

		/// <summary>
		/// Gets the data of the message.
		/// </summary>
		byte[] Data { get; }

		/// <summary>
		/// Updates the data before sending.
		/// </summary>
		void UpdateData();
	}
}
