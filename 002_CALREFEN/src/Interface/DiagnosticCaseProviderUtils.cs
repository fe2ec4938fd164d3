/*
 * Shared run and stop logic for providers that own a single diagnostic case. The provider keeps
 * the current cancellation source and passes it in along with a setter; a non-null source means a
 * run is in progress. Running marks the case Running, starts the work on a task, and marks it
 * Failed if the work throws. Stopping cancels the stored source.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;

namespace CALREFEN.Interface
{
  /// <summary>
  ///   Some utility methods that can be used to develop an <see cref="IDiagnosticCaseProvider"/>.
  /// </summary>
  public static class DiagnosticCaseProviderUtils
  {
    public static bool RunDiagnosticCase(Guid id, DiagnosticCase candidate, Action<CancellationToken> runAction, CancellationTokenSource cancellationTokenSource, Action<CancellationTokenSource> setCancellationTokenSource)
    {
      if (candidate != null && candidate.Id == id)
      {
        // A run is already in progress for this case, so no second one is started; true still
        // reports that the id matched.
        if (cancellationTokenSource != null)
        {
          return true;
        }

        lock (candidate)
        {
          candidate.State = DiagnosticCaseState.Running;
        }

        cancellationTokenSource = new CancellationTokenSource();
        // The source is stored before the task starts, so a Stop call made right away can find and
        // cancel it.
        setCancellationTokenSource(cancellationTokenSource);

        var cancellationToken = cancellationTokenSource.Token;
        Task.Factory
            .StartNew(() =>
            {
              try
              {
                runAction(cancellationToken);
              }
              finally
              {
                // The source is disposed and cleared whether runAction returns or throws, so a
                // later Run call on the same case can start a new run.
                cancellationTokenSource.Dispose();
                setCancellationTokenSource(null);
              }
            }, CancellationToken.None)
            .ContinueWith(
                task =>
                {
                  // This continuation runs only when the task faulted, which means runAction
                  // threw. The exception is logged and the case state becomes Failed under the
                  // same lock used elsewhere.
                  Logger.Error("DiagnosticCase", task.Exception.ToString());
                  lock (candidate)
                  {
                    candidate.State = DiagnosticCaseState.Failed;
                  }
                },
                TaskContinuationOptions.OnlyOnFaulted);
        return true;
      }

      return false;
    }

    public static bool StopDiagnosticCase(Guid id, DiagnosticCase candidate, CancellationTokenSource cancellationTokenSource)
    {
      if (candidate != null && candidate.Id == id)
      {
        cancellationTokenSource?.Cancel();
        return true;
      }

      return false;
    }


    public static NamedByteData CreateTextFile(string fileName, params string[] lines)
    {
      using (var ms = new MemoryStream())
      {
        using (var sw = new StreamWriter(ms, Encoding.UTF8))
        {
          if (lines != null)
          {
            foreach (var line in lines)
            {
              sw.WriteLine(line);
            }
          }

          sw.Flush();

          return new NamedByteData(fileName, ms, false);
        }
      }
    }
  }
}
