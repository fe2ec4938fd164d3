/*
 * Exposes a channel data item's payload, typed covariantly by TType.
 */
namespace CALREFEN.Common
{
	public interface IChannelData<out TType> : IChannelData
	{
		TType Data { get; }
	}
}
