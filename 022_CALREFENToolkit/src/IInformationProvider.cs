using CALREFEN.Interface;

namespace CALREFEN.Toolkit
{
	/// <summary>
	/// What the application tells about itself: its system events and its diagnostic cases.
	/// </summary>
	public interface IInformationProvider : ISystemInformationProvider, IDiagnosticCaseProvider
	{
	}
}
