using System;

namespace CALREFEN.Common
{
	/// <summary>
	/// ISource identifies a class that contains a sourceID
	/// that represents the ID of a data source. What data source means, is not stated here.
	/// By convention, a ISource will also usually derive from IChannelData.
	/// </summary>
	public interface ISource
	{
		/// <summary>
		/// Read-only here, so the implementer decides how SourceID gets set.
		/// </summary>
		Guid SourceID { get; }
	}
}
