namespace CALREFEN.Common
{
	// ReSharper disable once IdentifierTypo
	public interface IChannelData : IUnique, INamedSource, ITimestamp
	{
		
	}
}
