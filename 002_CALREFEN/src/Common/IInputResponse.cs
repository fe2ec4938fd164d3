/*
 * A uniquely identified reply to an input request that can report cancellation.
 */
namespace CALREFEN.Common
{
	public interface IInputResponse : IUnique
	{
		bool IsCancelled { get; }
	}
}
