/*
 * A data source that has a name in addition to its SourceID.
 */
namespace CALREFEN.Common
{
	public interface INamedSource : ISource
	{
		string SourceName { get; }
	}
}
