namespace CALREFEN.Toolkit.Services
{
	/// <summary>
	/// The settings a service and its configuration section share.
	/// </summary>
	public interface IServiceProperties
	{
		/// <summary>
		/// Whether the service is started by default.
		/// </summary>
		bool DoStart { get; set; }

		bool IsStarted { get; }
	}
}
