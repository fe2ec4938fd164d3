/*
 * Fetches the white standard with the Braccio robot as a standalone task, reporting through UILink
 * status messages. It checks that movement M1 is configured, that its file exists and that a
 * serial port is set, then runs the movement script. A failed check returns AbortAndNewDevice, an
 * exception at any step returns AbortAndSummaryPage, and success returns Continue.
 */
using System;
using System.Linq;
using Tool.TestCenter.AppController;
using Tool.TestCenter.Core.Robot.Braccio;
using Tool.TestCenter.Workflow.FieldService;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.Workflow.Sandbox
{
  [TaskName("HL-08.20")]
  public class TcTaskTestBraccio : TcTaskRegistrar
  {
    private const string KeyMovementWhiteStandard = "M1";

    public TcTaskTestBraccio()
    {
    }

    public override TcTaskResult ExecuteOperations()
    {
      try
      {
        var controller =
          TestCenterApplicationController.RobotBraccioControllers.FirstOrDefault();

        var movementsRootPath = controller.MovementsRootPath;
        var movements = controller.Movements;
        // Each failed check shows its message key and stops before the later checks run.
        if (!movements.ContainsKey(KeyMovementWhiteStandard))
        {
          UILink.ShowStatusMessage("M1NotConfigured", false);
          return TcTaskResult.AbortAndNewDevice;
        }
        var fileNameMovementWhiteStandard = movements[KeyMovementWhiteStandard];

        var pathFullMovementWhiteStandard = System.IO.Path.Combine(movementsRootPath, fileNameMovementWhiteStandard);

        if (!CALREFEN.Common.IO.CalrefenFile.Exists(pathFullMovementWhiteStandard))
        {
          UILink.ShowStatusMessage("FileNotExists", false, pathFullMovementWhiteStandard);
          return TcTaskResult.AbortAndNewDevice;
        }

        if (string.IsNullOrEmpty(controller.SerialPort))
        {
          UILink.ShowStatusMessage("ComPortNotConfigured", false);
          return TcTaskResult.AbortAndNewDevice;
        }

        // The boolean is true for this message and for script progress, and false for failures and
        // the final ready message.
        UILink.ShowStatusMessage("TryGetWhiteStandard", true);

        var scriptInterpreter = new ScriptInterpreter(pathFullMovementWhiteStandard,
          controller.SerialPort, ShowCurrentRobotMovementInfo);
        // Script progress reaches the status line through ShowCurrentRobotMovementInfo, passed to
        // the interpreter above.
        scriptInterpreter.ReadIn();

        UILink.ShowStatusMessage("WhiteStandardReady", false);
      }
      catch (Exception ex)
      {
        UILink.ShowStatusMessage(ex.Message, false);
        return TcTaskResult.AbortAndSummaryPage;
      }
      return TcTaskResult.Continue;
    }

    /// <summary>
    /// Forwards each interpreter message with its parameters, flagged true.
    /// </summary>
    private void ShowCurrentRobotMovementInfo(string message, string[] messageParameter)
    {
      UILink.ShowStatusMessage(message,true,messageParameter);
    }

  }
}
