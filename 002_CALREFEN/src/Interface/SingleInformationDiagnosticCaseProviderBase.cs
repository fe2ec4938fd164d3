/*
 * Base for providers that own exactly one diagnostic case, passed in at construction, with the
 * case object itself used as the lock. Summary entries return a clone of the case and self-test
 * entries are empty. A lookup by id returns the live object after running the UpdateOnGet hook.
 * Running and stopping delegate to DiagnosticCaseProviderUtils with this instance's cancellation
 * source. Subclasses supply the work through RunInternal and the persisted files through
 * GetPersistentDataInternal.
 */
using System;
using System.Threading;
using CALREFEN.Common.Data;

namespace CALREFEN.Interface
{
  public abstract class SingleInformationDiagnosticCaseProviderBase : IDiagnosticCaseProvider
  {
    protected readonly DiagnosticCase DiagnosticCase;
    private CancellationTokenSource _diagnosticCaseRunCancellationTokenSource;

    /// <inheritdoc />
    public virtual DiagnosticCaseCollection GetSystemSummaryEntries()
    {
      lock (DiagnosticCase)
      {
        var list = new DiagnosticCaseCollection();
        list.Add(DiagnosticCase.Clone());

        return list;
      }
    }

    /// <inheritdoc />
    public virtual DiagnosticCaseCollection GetSystemSelfTestEntries()
    {
      return new DiagnosticCaseCollection();
    }

    /// <inheritdoc />
    public DiagnosticCase GetDiagnosticCase(Guid id)
    {
      if (DiagnosticCase.Id == id)
      {
        lock (DiagnosticCase)
        {
          UpdateOnGet();
          // The live instance is returned, not a clone, so the caller sees later updates made by a
          // running task.
          return DiagnosticCase;
        }
      }

      return null;
    }

    protected virtual void UpdateOnGet()
    {
    }

    /// <inheritdoc />
    public virtual NamedByteDataCollection GetDiagnosticCasePersistentData(Guid id)
    {
      if (DiagnosticCase.Id != id)
      {
        return null;
      }

      return GetPersistentDataInternal();
    }

    protected SingleInformationDiagnosticCaseProviderBase(DiagnosticCase diagnosticCase)
    {
      DiagnosticCase = diagnosticCase;
    }

    protected abstract NamedByteDataCollection GetPersistentDataInternal();

    /// <inheritdoc />
    public void RunDiagnosticCase(Guid id)
    {
      DiagnosticCaseProviderUtils.RunDiagnosticCase(
        id,
        DiagnosticCase,
        this.RunInternal,
        _diagnosticCaseRunCancellationTokenSource,
        cts => _diagnosticCaseRunCancellationTokenSource = cts);
    }

    protected abstract void RunInternal(CancellationToken cancellationToken);

    /// <inheritdoc />
    public void StopDiagnosticCase(Guid id)
    {
      DiagnosticCaseProviderUtils.StopDiagnosticCase(id, DiagnosticCase, _diagnosticCaseRunCancellationTokenSource);
    }
  }
}
