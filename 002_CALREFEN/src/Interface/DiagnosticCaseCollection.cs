/*
 * Typed collection of diagnostic cases that can be created empty or filled from any sequence of
 * cases.
 */
using System.Collections.Generic;
using CALREFEN.Common.Data;

namespace CALREFEN.Interface
{
  public class DiagnosticCaseCollection : ComponentCollection<DiagnosticCase>
  {
    public DiagnosticCaseCollection()
    {
    }

    public DiagnosticCaseCollection(IEnumerable<DiagnosticCase> components) : base(components)
    {
    }
  }
}
