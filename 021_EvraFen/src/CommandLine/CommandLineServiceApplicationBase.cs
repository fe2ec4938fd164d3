/*
 * Serves as a base for console applications that report progress as ServiceMessages. Each message
 * is written to the console and, while WriteToLog is set, also appended to LogFile. Every line is
 * prefixed with ApplicationRunId, and the start and end helpers log the versioned application name
 * and machine details.
 */
using EvraFen.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using EvraFen.Database;


namespace EvraFen.CommandLine
{
  public abstract class CommandLineServiceApplicationBase
  {
		protected CommandLineServiceApplicationBase(string[] commandLineArguments)
		{
			CommandLineArguments = commandLineArguments;
		}

		#region *** Properties ***

		public string ApplicationName
    {
      get; protected set;
    }

    /// <summary>
    /// Reads the file version of the entry assembly on every call.
    /// </summary>
    public string ApplicationNameWithVersion
    {
      get
      {
        return $"{ApplicationName} {FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion}";
      }
    }

    public string LogFile
    {
      get; set;
    }

    public string[] CommandLineArguments
    {
      get;
    }

    /// <summary>
    /// Taken once when the object is created, so every line of one run carries the same prefix.
    /// </summary>
    public long ApplicationRunId { get; } = DateTime.Now.Ticks;

    public bool WriteToLog { get; set; } = true;

    #endregion

    private readonly object _logFileLockObject = new object();

		protected void LogProgramStart()
    {
      SendInformationOperationInfo($"{ApplicationNameWithVersion} started");
      SendInformationOperationInfo($"PC name: {Environment.MachineName}");
      SendInformationOperationInfo($"User name: {Environment.UserName}");
      SendInformationOperationInfo($"OS version: {Environment.OSVersion}");
    }

    protected void LogProgramEnd()
    {
      SendInformationOperationInfo($"{ApplicationNameWithVersion} ended");
    }

    protected void SendInformationOperationInfo(string message)
    {
      OperationInfo(new ServiceMessage(ServiceMessageType.Information, message));
    }

    protected void SendWarningOperationInfo(string message)
    {
      OperationInfo(new ServiceMessage(ServiceMessageType.Warning, message));
    }

    protected void SendErrorOperationInfo(string message)
    {
      OperationInfo(new ServiceMessage(ServiceMessageType.Error, message));
    }

    protected void OperationInfo(ServiceMessage message)
    {
      // Resets the retry counter so that a message sent again gets a full set of attempts.
      message.WriteAttempt = 0;
      Console.WriteLine($"{ApplicationRunId}\t{message}");
      if (WriteToLog)
      {
        WriteMessageToLog(message);
      }
    }

    private void WriteMessageToLog(ServiceMessage message)
    {
      string logFilePath = Path.GetDirectoryName(LogFile);

      // A bare file name has no directory part, so no directory is created and the file is written
      // relative to the working directory.
      if (!string.IsNullOrEmpty(logFilePath) && !Directory.Exists(logFilePath))
      {
        Directory.CreateDirectory(logFilePath);
      }

      // The lock belongs to this instance, so it orders writes only among threads that use this
      // object.
      lock (_logFileLockObject)
      {
        while (true)
        {
          try
          {
            message.WriteAttempt++;
            WriteToLogFile(message);
            return;
          }
          catch
          {
            // Makes up to 10 attempts, waiting 20, 40 and so on up to 180 ms between them, about
            // 0.9 s in all. After the tenth failure the message is dropped without any error.
            if (message.WriteAttempt < 10)
            {
              Thread.Sleep(20 * message.WriteAttempt);
            }
            else
            {
              return;
            }
          }
        }
      }
    }

    private void WriteToLogFile(ServiceMessage message)
    {
      File.AppendAllText(LogFile, $"{ApplicationRunId}\t{message}" + Environment.NewLine, Encoding.Unicode);
    }

    protected string GetCommandLineArgumentStartsWith(string start)
    {
      // Uses a case-sensitive prefix match and returns the whole argument, or null when no
      // argument starts with start.
      return CommandLineArguments.FirstOrDefault(argument => argument.StartsWith(start));
    }
  }
}
