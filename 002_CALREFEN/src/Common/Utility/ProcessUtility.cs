/*
 * Runs external commands without a window and gives back their standard output, either waiting up
 * to a timeout or returning at once, and attaches the process to a console through the Win32
 * AttachConsole call. Failures while starting or reading are logged at information level and turn
 * into an empty string or a silent return instead of an exception.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using CALREFEN.Common.Logging;

namespace CALREFEN.Common.Utility
{
   public static class ProcessUtility
   {
      /// <summary>
      /// The Win32 value that makes AttachConsole use the console of the parent process.
      /// </summary>
      const int ATTACH_PARENT_PROCESS = -1;

      public static string ExecuteProcess(string command, string arguments, int timeout, System.Text.Encoding outputEncoding = null)
      {
         try
         {
            using (var p = new Process())
            {
               // Left unset, the default encoding for redirected output applies.
               if (outputEncoding != null)
               {
                  p.StartInfo.StandardOutputEncoding = outputEncoding;
               }

               p.StartInfo.FileName = command;
               p.StartInfo.Arguments = arguments;
               p.StartInfo.UseShellExecute = false;
               p.StartInfo.CreateNoWindow = true;
               p.StartInfo.RedirectStandardOutput = true;
               p.Start();
               // Output is read while waiting, so a child that writes much does not block. On
               // timeout the process is stopped so that its output closes.
               var output = p.StandardOutput.ReadToEndAsync();
               if (!p.WaitForExit(timeout))
               {
                  try
                  {
                     // Kill throws InvalidOperationException if the process exited between the
                     // wait timing out and this call; that case is ignored.
                     p.Kill();
                  }
                  catch (InvalidOperationException)
                  {
                  }
               }

               // Blocks until the output stream closes, which happens at exit or after the kill.
               return output.Result;
            }
         }
         catch (Exception e)
         {
            Logger.Information(e, false);
            return string.Empty;
         }
      }

      /// <summary>
      /// Returns without waiting. Disposing the Process only releases the handle and doesn't stop
      /// the child. Output is read and discarded in the background.
      /// </summary>
      public static void ExecuteProcessAsync(string command, string arguments, System.Text.Encoding outputEncoding = null)
      {
         try
         {
            using (var p = new Process())
            {
               if (outputEncoding != null)
               {
                  p.StartInfo.StandardOutputEncoding = outputEncoding;
               }

               p.StartInfo.FileName = command;
               p.StartInfo.Arguments = arguments;
               p.StartInfo.UseShellExecute = false;
               p.StartInfo.CreateNoWindow = true;
               p.StartInfo.RedirectStandardOutput = true;
               p.Start();
               p.StandardOutput.ReadToEndAsync();
            }
         }
         catch (Exception e)
         {
            Logger.Information(e, false);
         }
      }

      public static bool Is64BitProcess
      {
         get { return Environment.Is64BitProcess; }
      }

      /// <summary>
      /// SetLastError lets a caller get the failure reason from Marshal.GetLastWin32Error when this
      /// returns false.
      /// </summary>
      [DllImport("kernel32.dll", SetLastError = true)]
      static extern bool AttachConsole(int dwProcessId);

      public static bool AttachProcessToConsole(int dwProcessId)
      {
         return AttachConsole(dwProcessId);
      }

      public static bool AttachProcessToConsole()
      {
         return AttachProcessToConsole(ATTACH_PARENT_PROCESS);
      }
   }
}
