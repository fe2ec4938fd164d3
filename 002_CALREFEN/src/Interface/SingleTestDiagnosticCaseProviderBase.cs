/*
 * Provider base for a single case that appears in the self-test list instead of the summary. The
 * two overrides swap the base behaviours, so the summary is empty and the self-test list holds the
 * clone.
 */
using CALREFEN.Common.Data;

namespace CALREFEN.Interface
{
  public abstract class SingleTestDiagnosticCaseProviderBase : SingleInformationDiagnosticCaseProviderBase
  {
    protected SingleTestDiagnosticCaseProviderBase(DiagnosticCase diagnosticCase)
      : base(diagnosticCase)
    {
    }

    /// <inheritdoc />
    public override DiagnosticCaseCollection GetSystemSummaryEntries()
    {
      return base.GetSystemSelfTestEntries();
    }

    /// <inheritdoc />
    public override DiagnosticCaseCollection GetSystemSelfTestEntries()
    {
      return base.GetSystemSummaryEntries();
    }
  }
}
