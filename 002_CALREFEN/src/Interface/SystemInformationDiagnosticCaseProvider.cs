/*
 * Provides one system information case whose run executes systeminfo.exe, stores the output text
 * in the case, and marks it Completed with a new time stamp. The persisted data is that stored
 * text, written to a single text file. Each provider instance gives its case a fresh Guid.
 */
using System;
using System.Text;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;

namespace CALREFEN.Interface
{
  public class SystemInformationDiagnosticCaseProvider : SingleInformationDiagnosticCaseProviderBase
  {
    /// <inheritdoc />
    protected override void RunInternal(CancellationToken cancellationToken)
    {
      // The process runs before the lock is taken, so readers of the case are not blocked while it
      // executes.
      var systemInformation = GetSystemInformation();

      var casted = (SystemInformationDiagnosticCase)DiagnosticCase;
      lock (casted)
      {
        casted.State = DiagnosticCaseState.Completed;
        casted.TimeStamp = CalrefenDateTime.UtcNow;
        casted.SystemInformation = systemInformation;
      }
    }

    public SystemInformationDiagnosticCaseProvider() : base(
      new SystemInformationDiagnosticCase
      {
        Header = "System Information".ToLocalizableText(),
        Id = Guid.NewGuid(),
        TimeStamp = CalrefenDateTime.UtcNow
      })
    {
    }

    /// <inheritdoc />
    protected override NamedByteDataCollection GetPersistentDataInternal()
    {
      var diagnosticCase = (SystemInformationDiagnosticCase)DiagnosticCase;
      var list = new NamedByteDataCollection();
      list.Add(DiagnosticCaseProviderUtils.CreateTextFile("SystemInformation.txt", diagnosticCase.SystemInformation));

      return list;
    }

    private static string GetSystemInformation()
    {
      return ProcessUtility.ExecuteProcess("systeminfo.exe", "", 60000, Encoding.GetEncoding(850));
    }
  }
}
