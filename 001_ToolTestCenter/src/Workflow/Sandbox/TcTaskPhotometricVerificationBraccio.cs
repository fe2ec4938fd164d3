/*
 * Adds a Braccio robot arm step to the photometric verification task: before the base measurements
 * run, the robot fetches the white standard and that standard is measured.
 * ExecuteMeasurementOperations first validates the robot configuration, which also stores the full
 * movement file path. Only then does it run the movement script over the controller's serial port,
 * measure the white standard and hand over to the base sequence. Progress goes out through
 * _currentAction. A configuration problem returns false, while a failed robot move or measurement
 * throws TcTaskOperationException.
 */
using Tool.TestCenter.AppController;
using Tool.TestCenter.Core.Robot.Braccio;
using Tool.TestCenter.Workflow.FieldService;
using Tool.TestCenter.Workflow.Tasks;
using System;
using System.Linq;

namespace Tool.TestCenter.Workflow.Sandbox
{
  [TaskName("TC-QV.08_Braccio")]
  public class TcTaskPhotometricVerificationBraccio : TcTaskPhotometricVerification
  {
    /// <summary>
    /// Key looked up in controller.Movements to find the movement file that fetches the white
    /// standard.
    /// </summary>
    private const string KeyMovementWhiteStandard = "M1";

    #region construction

    public TcTaskPhotometricVerificationBraccio(string fileNameSimulatedMeasurementData)
    {
    }

    /// <summary>
    /// The task factory creates tasks without arguments.
    /// </summary>
    public TcTaskPhotometricVerificationBraccio()
    {
    }

    #endregion construction

    #region Measurements

    /// <summary>
    /// Order matters: CheckRobotBraccioConfig sets PathFullMovementWhiteStandard, which the robot
    /// move reads, and returning false here skips both the move and the base measurements.
    /// </summary>
    protected override bool ExecuteMeasurementOperations(DateTime dateTime)
    {
      if (!CheckRobotBraccioConfig())
      {
        return false;
      }
      TriggerRobotActionWhiteStandard();
      return base.ExecuteMeasurementOperations(dateTime);
    }

    #region Robot Movement

    /// <summary>
    /// The last callback argument is false before the move and true after the move and after the
    /// measurement; a failed step throws instead of reporting.
    /// </summary>
    private void TriggerRobotActionWhiteStandard()
    {
      var localizedActionMsg = GetLocalizedActionMsg(TcTaskCurrentAction.ExecuteRobotMoveWhiteStandard);

      _currentAction?.Invoke(TcTaskCurrentAction.ExecuteMeasurementBlackStandard, localizedActionMsg, null, false);

      // The robot helper returns false rather than throwing, so the failure is turned into a task
      // exception carrying an error number.
      if (!RobotExecuteTryGetWhiteStandard())
      {
        throw new TcTaskOperationException(TcTaskErrorNumber.RequestInputBlackStandardFailed,
          GetLocalizableErrorMsg(TcTaskErrorNumber.RequestInputBlackStandardFailed));
      }

      _currentAction?.Invoke(TcTaskCurrentAction.ExecuteMeasurementBlackStandard, localizedActionMsg, null, true);

      if (!ExecuteMeasurementStandard(PhotometricVerificationStandardType.White))
      {
        throw new TcTaskOperationException(TcTaskErrorNumber.ExecuteMeasurementBlackStandardFailed,
          GetLocalizableErrorMsg(TcTaskErrorNumber.ExecuteMeasurementBlackStandardFailed));
      }

      _currentAction?.Invoke(TcTaskCurrentAction.ExecuteMeasurementBlackStandard, localizedActionMsg, null, true);
    }

    /// <summary>
    /// Any exception from building or running the interpreter, including access to the controller,
    /// is reported by its message and becomes false.
    /// </summary>
    private bool RobotExecuteTryGetWhiteStandard()
    {
      try
      {
        ShowCurrentRobotMovementInfo("Try to get White Standard ....", null);

        // Only the first registered Braccio controller is used.
        var controller =
          TestCenterApplicationController.RobotBraccioControllers.FirstOrDefault();

        // The interpreter gets the movement file, the serial port and ShowCurrentRobotMovementInfo
        // as its progress callback.
        var scriptInterpreter = new ScriptInterpreter(PathFullMovementWhiteStandard,
          controller.SerialPort, ShowCurrentRobotMovementInfo);
        scriptInterpreter.ReadIn();

        ShowCurrentRobotMovementInfo("White Standard is ready now !",null);
      }
      catch (Exception ex)
      {
        ShowCurrentRobotMovementInfo(ex.Message,null);
        return false;
      }
      return true;
    }

    private void ShowCurrentRobotMovementInfo(string message, string[] messageParameters)
    {
      _currentAction?.Invoke(TcTaskCurrentAction.ExecuteMeasurementBlackStandard, message, messageParameters, false);
    }

    /// <summary>
    /// The checks run in order and stop at the first failure, which reports a message key and
    /// returns false. For example, a missing M1 entry means the file and port are never checked.
    /// </summary>
    private bool CheckRobotBraccioConfig()
    {
      try
      {
        var controller =
          TestCenterApplicationController.RobotBraccioControllers.FirstOrDefault();

        var movementsRootPath = controller.MovementsRootPath;
        var movements = controller.Movements;
        if (!movements.ContainsKey(KeyMovementWhiteStandard))
        {
          _currentAction?.Invoke(TcTaskCurrentAction.ExecuteRobotMove, "M1NotConfigured", null, false);
          return false;
        }
        var fileNameMovementWhiteStandard = movements[KeyMovementWhiteStandard];

        // Stored as a side effect for RobotExecuteTryGetWhiteStandard. For example, root
        // "Movements" and file "white.txt" combine to "Movements\white.txt" on Windows.
        PathFullMovementWhiteStandard = System.IO.Path.Combine(movementsRootPath, fileNameMovementWhiteStandard);

        if (!CALREFEN.Common.IO.CalrefenFile.Exists(PathFullMovementWhiteStandard))
        {
          _currentAction?.Invoke(TcTaskCurrentAction.ExecuteRobotMove, "FileNotExists",
            new[] { PathFullMovementWhiteStandard },false);
          return false;
        }

        if (string.IsNullOrEmpty(controller.SerialPort))
        {
          _currentAction?.Invoke(TcTaskCurrentAction.ExecuteRobotMove, "ComPortNotConfigured",
            null, false);
          return false;
        }
      }
      catch (Exception ex)
      {
        _currentAction?.Invoke(TcTaskCurrentAction.ExecuteRobotMove, ex.Message,
          null, false);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Set only by CheckRobotBraccioConfig, so it is null until that check has got past the M1
    /// lookup.
    /// </summary>
    private string PathFullMovementWhiteStandard { get; set; }

    #endregion Robot Movement

    #endregion Measurements
  }
}
