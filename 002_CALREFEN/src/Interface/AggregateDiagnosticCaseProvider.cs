/*
 * Combines several diagnostic case providers behind one provider interface. The provider sequence
 * is fetched anew from the getter on every call, so providers added or removed later are seen by
 * the next call. List methods concatenate each provider's entries in the order the getter yields
 * them. Lookups return the first non-null answer. Run and stop requests go to every provider, and
 * each one decides whether the id is its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Data;

namespace CALREFEN.Interface
{
  /// <summary>
  ///   <see cref="IDiagnosticCaseProvider"/> that aggregates the diagnostic cases of several providers.
  /// </summary>
  public class AggregateDiagnosticCaseProvider : IDiagnosticCaseProvider
  {
    private readonly Func<IEnumerable<IDiagnosticCaseProvider>> _diagnosticCaseProvidersGetter;

    /// <inheritdoc />
    public DiagnosticCaseCollection GetSystemSummaryEntries()
    {
      return new DiagnosticCaseCollection(_diagnosticCaseProvidersGetter().SelectMany(x=> x.GetSystemSummaryEntries()));
    }

    /// <inheritdoc />
    public DiagnosticCaseCollection GetSystemSelfTestEntries()
    {
      return new DiagnosticCaseCollection(_diagnosticCaseProvidersGetter().SelectMany(x => x.GetSystemSelfTestEntries()));
    }

    /// <inheritdoc />
    public DiagnosticCase GetDiagnosticCase(Guid id)
    {
      // Select is lazy, so FirstOrDefault stops querying providers after the first non-null case;
      // with no match, or no providers, the result is null.
      return _diagnosticCaseProvidersGetter().Select(x => x.GetDiagnosticCase(id)).FirstOrDefault(x => x != null);
    }

    /// <inheritdoc />
    public NamedByteDataCollection GetDiagnosticCasePersistentData(Guid id)
    {
      return _diagnosticCaseProvidersGetter().Select(x => x.GetDiagnosticCasePersistentData(id)).FirstOrDefault(x => x != null);
    }

    /// <inheritdoc />
    public void RunDiagnosticCase(Guid id)
    {
      foreach (var diagnosticCaseProvider in _diagnosticCaseProvidersGetter())
      {
        diagnosticCaseProvider.RunDiagnosticCase(id);
      }
    }

    /// <inheritdoc />
    public void StopDiagnosticCase(Guid id)
    {
      foreach (var diagnosticCaseProvider in _diagnosticCaseProvidersGetter())
      {
        diagnosticCaseProvider.StopDiagnosticCase(id);
      }
    }

/// <summary>
///   Initializes a new instance of the <see cref="AggregateDiagnosticCaseProvider"/>.
/// </summary>
public AggregateDiagnosticCaseProvider(Func<IEnumerable<IDiagnosticCaseProvider>>  diagnosticCaseProvidersGetter)
    {
      _diagnosticCaseProvidersGetter = diagnosticCaseProvidersGetter;
    }
  }
}
