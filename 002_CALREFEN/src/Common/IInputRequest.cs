/*
 * A uniquely identified input request with a scope, a group and an enabled flag.
 */
namespace CALREFEN.Common
{
	public interface IInputRequest : IUnique
	{
		InputRequestScope Scope { get; }

		string Group { get; }

		bool IsEnabled { get; set; }
	}
}
