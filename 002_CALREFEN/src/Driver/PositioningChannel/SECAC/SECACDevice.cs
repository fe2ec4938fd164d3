/*
 * Drives one positioning controller over PROFIBUS by exchanging 32-byte telegrams through an
 * IProfibusDevice. Enable first runs the error-clear and four-step enable sequence and then starts
 * a background poller. Every 2 ms the poller reads the status word, position, digital inputs and
 * control word, and from them raises HomingComplete and MotionComplete and re-enables a faulted
 * controller during a task. MoveToPosition starts a task with a start-bit handshake. _pbSyncObject
 * serialises bus exchanges, and _startTaskSyncObject keeps status reads, task starts and recovery
 * from interleaving. _reenablingHW pauses the poller while hardware is being re-enabled.
 */
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Data.Positioning;
using System;
using System.Text;
using System.Threading;

namespace CALREFEN.Driver.PositioningChannel.SECAC
{
  public class SECACDevice
  {
    private IProfibusDevice _pbDevice;
    private object _pbSyncObject = new Object();
    private object _startTaskSyncObject = new Object();
    /// <summary>
    /// Reset by the timed MoveToPosition and set by FireMotionComplete, so a caller can wait for
    /// the end of a task.
    /// </summary>
    private ManualResetEvent _taskFinished = new ManualResetEvent(false);
    /// <summary>
    /// Number of retries after the first failed start, so MoveToPosition makes up to four attempts.
    /// </summary>
    private int _taskRetries = 3;
    private bool _positioningTaskActive;
    private bool _lastMc;
    private bool _mc;
    private Thread _statusPoller;
    private bool _enabled;
    private AutoResetEvent _digInRefreshed = new AutoResetEvent(false);

    private bool SendFreeTelegram(PBFreetelegram sendTelegram,ref PBFreetelegram receiveTelegram,int timeoutMs)
    {
      // Tries up to three times. After each failed exchange it reinitialises the bus device and
      // re-enables the controller before the next try.
      int trial = 0;
      bool successfull;
      do
      {
        successfull = SendFreeTelegramInternal(sendTelegram, ref receiveTelegram, timeoutMs);
        if (!successfull)
        {
          Logger.Error(string.Format("SendFreeTelegramInternal was not successfull on trial {0} Possible PROFIBUS IO error. Reenabling device...",trial+1));
          TryRecoverFromSlaveOffError();
        }
        trial++;
      } while (!successfull && trial<3);
      return successfull;
    }

    private bool SendFreeTelegramInternal(PBFreetelegram sendTelegram, ref PBFreetelegram receiveTelegram, int timeoutMs)
    {
      // Held for the whole polling wait, so no other telegram can go out on this device until the
      // response is matched or the wait ends.
      lock (_pbSyncObject)
      {
        int elapsedMs = 0;
        byte[] bytes = new byte[PBTelegram.Size()];
        Exception innerEx = null;
        while (true)
        {
          try
          {
            // An exception from the bus is stored rather than thrown. It is only logged once the
            // timeout expires, and the loop keeps polling in the meantime.
            ProfibusDevice.SendReceive(sendTelegram.GetBytes(), ref bytes, ProfibusOffset, SlaveId);
          }
          catch (Exception ex)
          {
            innerEx = ex;
          }
          // A response counts as matched when its byte 3 equals the handshake byte of the sent
          // telegram. Because the buffer keeps its last contents, a failed exchange is checked
          // against the previous data.
          if (bytes[3] == sendTelegram.HandshakeByte)
          {
            receiveTelegram.SetBytes(bytes);
            return true;
          }
          else if (elapsedMs >= timeoutMs)
          {
            if (innerEx != null)
              Logger.Error("CalraLin.Positioning.SECAC.Error", "SendReceive() failed with exception: " + innerEx.Message);
            return false;
          }
          Thread.Sleep(1);
          // Counts loop passes of a 1 ms sleep each, so the real wait is at least timeoutMs plus
          // the bus time.
          elapsedMs++;
        }
      }
    }

    

    public int ProfibusOffset { get; set; }
    public int SlaveId { get; set; }
    
    public IProfibusDevice ProfibusDevice { get { return _pbDevice; } }
    public int AxisIndex { get; protected set; }
    public bool Homed { get; private set; }
    public bool MC { get; private set; }
    public int CurrentPositionValue { get { return _currentPositionValue; } }
    public int TimeOutMs { get; set; }
    public bool NegativeLimit { get { return _negLimit; } }
    public bool PositiveLimit { get { return _posLimit; } }
    public uint CurrentDigInValue { get { return _digInsFiltered; } }
    
    public SECACDevice(IProfibusDevice pbDevice, int pbOffset, int axisIndex)
    {
      // These defaults apply until the caller changes the public home properties before calling
      // Home.
      Homed = false;
      _pbDevice = pbDevice;
      ProfibusOffset = pbOffset;
      AxisIndex = axisIndex;
      HomeAcceleration = 1000;
      HomeMethod = 17;
      HomeSpeed = 100;
      HomeOffset = 0;
      HomeCrawlSpeed = 10;
      TimeOutMs = 1000;
    }

    public int HomeCrawlSpeed { get; set; }
    public int HomeAcceleration { get; set; }
    public int HomeMethod { get; set; }
    public int HomeSpeed { get; set; }
    public int HomeOffset { get; set; }

    private void EnableC1()
    {
      PBFreetelegram sendTelegram = new PBFreetelegram();
      PBFreetelegram receiveTelegram = new PBFreetelegram();

      // Every enable step writes its value in slot 0 and also requests slot 1 with object 0x6041.
      sendTelegram.SetObject(
          0,
          0x6510,
          0x10,
          0x02,
          0x02);

      sendTelegram.SetObject(
          1,
          0x6041,
          0,
          0x01,
          0);

      if (!SendFreeTelegram(sendTelegram, ref receiveTelegram, 5000))
      {
        throw new Exception(string.Format("Unable to enable controller at address {0}. EnableC1() failed.".Localize(), ProfibusOffset));
      }
      Thread.Sleep(100);
    }

    private void EnableC2()
    {
      PBFreetelegram sendTelegram = new PBFreetelegram();
      PBFreetelegram receiveTelegram = new PBFreetelegram();

      // C2, C3 and C4 write 6, 7 and then 0x0F to object 0x6040, the object that
      // GetControllerStatus reads back as the control word. EnableHardware runs them in this order
      // with 100 ms between steps.
      sendTelegram.SetObject(
          0,
          0x6040,
          0,
          0x02,
          6);
      sendTelegram.SetObject(
          1,
          0x6041,
          0,
          0x01,
          0);

      if (!SendFreeTelegram(sendTelegram, ref receiveTelegram, 5000))
      {
        throw new Exception(string.Format("Unable to enable controller at address {0}. EnableC2() failed.".Localize(), ProfibusOffset));
      }
      Thread.Sleep(100);
    }

    private void EnableC3()
    {
      PBFreetelegram sendTelegram = new PBFreetelegram();
      PBFreetelegram receiveTelegram = new PBFreetelegram();

      sendTelegram.SetObject(
          0,
          0x6040,
          0,
          0x02,
          7);
      sendTelegram.SetObject(
          1,
          0x6041,
          0,
          0x01,
          0);

      if (!SendFreeTelegram(sendTelegram, ref receiveTelegram, 5000))
      {
        throw new Exception(string.Format("Unable to enable controller at address {0}. EnableC3() failed.".Localize(), ProfibusOffset));
      }
      Thread.Sleep(100);
    }

    private void EnableC4()
    {
      PBFreetelegram sendTelegram = new PBFreetelegram();
      PBFreetelegram receiveTelegram = new PBFreetelegram();

      sendTelegram.SetObject(
          0,
          0x6040,
          0,
          0x02,
          0x0F);
      sendTelegram.SetObject(
          1,
          0x6041,
          0,
          0x01,
          0);

      if (!SendFreeTelegram(sendTelegram, ref receiveTelegram, 5000))
      {
        throw new Exception(string.Format("Unable to enable controller at address {0}. EnableC4() failed.".Localize(), ProfibusOffset));
      }
      Thread.Sleep(100);
    }

    private void ParseControllerStatus()
    {
      GetPlausiblePositionValue();
      // Homed is only ever set to true in this class, so HomingComplete fires once, on the first
      // poll that sees both bits of 0x1200 set.
      if ((((_statusWord & 0x1200) == 0x1200) && (!Homed)) == true)
      {
        Homed = true;
        if (HomingComplete != null) HomingComplete(this, new EventArgs());
      }
      _mc = ((_statusWord & 0x0400) == 0x0400);
      // Fires only on a rising edge of bit 0x0400 after homing and while MC is still false.
      // StartMotionTask clears _lastMc and MC so the next edge is seen.
      if (_lastMc !=_mc && _mc==true && MC==false && Homed == true)
      {
        FireMotionComplete();
      }
      _lastMc = _mc;

      _negLimit = (1u == (_digIns & 1u));
      _posLimit = (2u == (_digIns & 2u));
      // Keeps bits 24–27 and shifts them down to 0–15. Example: _digIns 0x0A000001 gives _negLimit
      // true and a filtered value of 0x0A.
      _digInsFiltered = _digIns & 0b1111000000000000000000000000;
      _digInsFiltered >>= 24;
      // Wakes one waiting ReadDigitalIn or ReadDigitalOut call, so that call returns the value
      // just parsed.
      _digInRefreshed.Set();

      // A newly active limit switch during a homed positioning task ends the task early.
      // MotionComplete then reports the filtered current position, not the target.
      if (_negLimit != _lastNegLimit  && _negLimit == true && _positioningTaskActive == true && Homed == true)
      {
        Logger.Warning("CalraLin.Positioning.SECAC.Trace", "Limit switch active for axis "
          + AxisIndex + ": " + CurrentPositionValue + " (targeted "
          + _currentTargetAxisPosition.PositionValue + ")");
        FireMotionComplete();
      }
      else if (_posLimit != _lastPosLimit && _posLimit == true && _positioningTaskActive == true && Homed == true)
      {
        Logger.Warning("CalraLin.Positioning.SECAC.Trace", "Limit switch active for axis "
          + AxisIndex + ": " + CurrentPositionValue + " (targeted "
          + _currentTargetAxisPosition.PositionValue + ")");
        FireMotionComplete();
      }
      _lastNegLimit = _negLimit;
      _lastPosLimit = _posLimit;
    }

    

    public void SetDigitalOut(byte mask, byte value)
    {
      // The 3-bit output field starts at bit 25. Example: mask 0x05 becomes 0x0A000000, while mask
      // 0x09 loses bit 3 in the filter and is logged.
      int digoutMask = mask << 25;
      int digoutVal = value << 25;
      PBFreetelegram sendTelegram = new PBFreetelegram();
      PBFreetelegram receiveTelegram = new PBFreetelegram();

      byte[] bytes = new byte[PBTelegram.Size()];

      int filteredMask = digoutMask & (0x07 << 25);
      if (filteredMask != digoutMask)
      {
        Logger.Error("CalraLin.Positioning.SECAC.Trace", "Filtered digital out mask (" + filteredMask +
          ") for controller at address " + ProfibusOffset + " does not match the desired digital out mask (" +
          digoutMask + "). Check path's action ID.");
      }
      // The mask goes to sub-index 2 and the value to sub-index 1 of the same object. The value is
      // sent unfiltered, so only the filtered mask limits which outputs change.
      sendTelegram.SetObject(
          0,
          0x60FE,
          0x02,
          0x02,
          filteredMask);

      sendTelegram.SetObject(
          1,
          0x60FE,
          0x01,
          0x02,
          digoutVal);
      if (!SendFreeTelegram(sendTelegram, ref receiveTelegram,TimeOutMs))
      {
        throw new PositioningException("Unable to set digital out on controller at address ".Localize() + ProfibusOffset + ". SendFreeTelegram() timed out.");
      }
    }

    public uint ReadDigitalIn()
    {
      // Waits up to 1 s for the poller's next parse. On timeout it logs and still returns the last
      // filtered value.
      if (!_digInRefreshed.WaitOne(1000))
        Logger.Error("CalraLin.Positioning.SECAC.Trace", "Did not get a fresh digital input value after 1000 ms on SEC-AC device!");
      return _digInsFiltered;
    }

    public uint ReadDigitalOut()
    {
      // Waits and returns in the same way as ReadDigitalIn, giving the same filtered input value.
      if (!_digInRefreshed.WaitOne(1000))
        Logger.Error("CalraLin.Positioning.SECAC.Trace", "Did not get a fresh digital input value after 1000 ms on SEC-AC device!");
      return _digInsFiltered;
    }

    private bool GetControllerStatus()
    {
      PBFreetelegram sendTelegram = new PBFreetelegram();
      PBFreetelegram receiveTelegram = new PBFreetelegram();

      sendTelegram.SetObject(
          0,
          0x6041,
          0,
          0x01,
          0);

      sendTelegram.SetObject(
          1,
          0x6064,
          0,
          0x01,
          0);

      sendTelegram.SetObject(
          2,
          0x60FD,
          0,
          0x01,
          0);

      sendTelegram.SetObject(
          3,
          0x6040,
          0,
          0x01,
          0);

      // On failure the fields below keep their previous values, and the poller parses those stale
      // readings.
      if (!SendFreeTelegram(sendTelegram, ref receiveTelegram, TimeOutMs))
      {
        return false;
      }

      // The offsets follow the order of the four requested slots: status word, raw position,
      // digital inputs and control word.
      receiveTelegram.GetValue(18, ref _statusWord);
      receiveTelegram.GetValue(20, ref _currentPositionValueRaw);
      receiveTelegram.GetValue(24, ref _digIns);
      receiveTelegram.GetValue(30, ref _controlWord);
      return true;
    }

    private void StatusPollerProc()
    {
      try
      {
        while (true)
        {
          // Skipped while ReenableHardware or recovery is running, so the poller does not exchange
          // telegrams in the middle of an enable sequence.
          if(_reenablingHW==false)
          {
            lock (_startTaskSyncObject)
            {
              GetControllerStatus();
              ParseControllerStatus();
            }

            // Recovery happens only during a task. A fault bit 0x08 is cleared first, and a
            // control word of 0 alone leads straight to re-enabling. The target is then restarted
            // with forceHWAccess so the same-target shortcut is bypassed.
            if (_positioningTaskActive == true) //dont reenable if no positioning task active...
            {
              if ((0x08 == (0x08 & _statusWord)) || (_controlWord == 0))
              {
                try
                {
                  if ((0x08 == (0x08 & _statusWord)))
                  {
                    Logger.Error("CalraLin.Positioning.SECAC.Trace", "Error: Fault on controller at address " + ProfibusOffset + " in ParseStatusword");
                    ClearError();
                  }
                  Logger.Error("CalraLin.Positioning.SECAC.Trace", "Error: Controller at address " + ProfibusOffset + "was off, reenabled in PollerProc...");
                  ReenableHardware();
                  StartMotionTask(_currentTargetAxisPosition, true);
                }
                catch (Exception ex)
                {
                  // Failures are logged and the loop goes on, so the next poll can try again.
                  Logger.Error("CalraLin.Positioning.SECAC.Trace", "Error: Reenabling controller at address " + ProfibusOffset + " failed in PollerProc: " + ex.Message);
                }
              }
            }
          }

          // The ThreadAbortException catch lets Disable's Abort end the loop without escaping the
          // thread.
          Thread.Sleep(2);
        }
      }
      catch (ThreadAbortException)
      {
      }
      
    }

    private void ClearError()
    {
      PBFreetelegram sendTelegram = new PBFreetelegram();
      PBFreetelegram receiveTelegram = new PBFreetelegram();


      // Writes 0x80 to the control-word object; a failed exchange throws, which stops
      // EnableHardware before the enable steps.
      sendTelegram.SetObject(
          0,
          0x6040,
          0,
          0x02,
          0x80);

      sendTelegram.SetObject(
          1,
          0x6041,
          0,
          0x01,
          0);

      if (!SendFreeTelegram(sendTelegram, ref receiveTelegram, TimeOutMs))
      {
        throw new PositioningException(string.Format("Failed to reset error on device at address {0}.".Localize(), ProfibusOffset));
      }

    }

    private void TryRecoverFromSlaveOffError()
    {
      // EnableHardware sends through SendFreeTelegram, which can call back into this method. The
      // flag stops that nested recovery.
      if (_recoveringSlaveOff) return;
      _recoveringSlaveOff = true;
      _reenablingHW = true;
      try
      {
        // Monitor locks are re-entrant, so this does not block when recovery starts inside
        // StartMotionTask on the same thread.
        lock (_startTaskSyncObject)
        {
          _pbDevice.DeInit();
          _pbDevice.Init();
          EnableHardware();
        }
      }
      catch (Exception ex)
      {
        // Recovery failures are only logged; the caller's retry loop then decides the outcome.
        Logger.Error("CalraLin.Positioning.SECAC.Error", "Recovery of device at address " + ProfibusOffset + " failed with exception: " + ex.Message);
      }
      finally
      {
        _reenablingHW = false;
        _recoveringSlaveOff = false;
      }
    }

    public void Home()
    {
      if (!_enabled) throw new PositioningException(string.Format("Failed to home disabled device at address {0}.".Localize(), ProfibusOffset));
      Logger.Information("CalraLin.Positioning.SECAC.Trace", "Homing....", false);



      lock(_pbSyncObject)
      {
        PBHomeTelegram sendTelegram = new PBHomeTelegram(HomeMethod, HomeOffset,
            HomeSpeed, HomeCrawlSpeed, HomeAcceleration);
        byte[] bytes = new byte[PBTelegram.Size()];
        // Sent once with no handshake check and the response discarded. Completion is reported
        // later by the poller through HomingComplete.
        _pbDevice.SendReceive(sendTelegram.GetBytes(), ref bytes,ProfibusOffset,SlaveId);
        Thread.Sleep(50);
      }
    }

    private short _statusWord;
    private CALREFEN.Driver.Data.Positioning.AxisPosition _currentTargetAxisPosition;
    private CALREFEN.Driver.Data.Positioning.AxisPosition _lastTargetAxisPosition;
    private short _controlWord;
    private int _currentPositionValue;
    private int _currentPositionValueRaw;
    private int _currentMoveDirection = 0;
    private uint _digIns;
    private bool _negLimit;
    private bool _lastNegLimit;
    private bool _posLimit;
    private bool _lastPosLimit;
    private uint _digInsFiltered;
    private bool _reenablingHW;
    private bool _recoveringSlaveOff;

    public void Enable()
    {
      if (_enabled) return;
      // Runs before the poller starts. If it throws, _enabled stays false and no thread is
      // created.
      EnableHardware();

      _statusPoller = new Thread(StatusPollerProc);
      _statusPoller.IsBackground = true;
      _statusPoller.Start();
      _enabled = true;
    }
    private void EnableHardware()
    {
      ClearError();
      EnableC1();
      EnableC2();
      EnableC3();
      EnableC4();
    }

    public void Disable()
    {
      try
      {
        // The finally block aborts the poller and clears _enabled even when disabling the hardware
        // throws.
        DisableHardware();
      }
      finally
      {
        _statusPoller.Abort();
        _enabled = false;
      }
    }
    private void DisableHardware()
    {
      PBFreetelegram sendTelegram = new PBFreetelegram();
      PBFreetelegram receiveTelegram = new PBFreetelegram();

      sendTelegram.SetObject(
          0,
          0x6040,
          0,
          0x02,
          0);

      sendTelegram.SetObject(
          1,
          0x6041,
          0,
          0x01,
          0);
      // Calls the internal send directly, so there are no retries or bus recovery, and a timeout
      // is ignored.
      SendFreeTelegramInternal(sendTelegram, ref receiveTelegram, TimeOutMs);
    }

    public event EventHandler<AxisPositionReachedEventArguments> MotionComplete;
    public event EventHandler HomingComplete;

    public void MoveToPosition(AxisPosition axisPosition, int timeoutMs)
    {
      // Reset before starting, so a completion from an earlier task cannot satisfy this wait.
      _taskFinished.Reset();
      MoveToPosition(axisPosition);
      if (_taskFinished.WaitOne(timeoutMs) == false)
      {
        throw new PositioningException(string.Format("Positioning task did not finished within timeout ({0}ms).".Localize(), timeoutMs));
      }
    }

    public void MoveToPosition(AxisPosition axisPosition)
    {
      if (!_enabled) throw new PositioningException(string.Format("Cannot move to position {0}. Device at address {1} is disabled.".Localize(), axisPosition.PositionValue, ProfibusOffset));
      // Only PositioningException is retried; any other exception leaves at once. Each failure
      // re-enables the hardware under the task lock. With _taskRetries at 3, trial reaches 4 after
      // the fourth failure and the last exception is rethrown.
      int trial = 0;
      Exception lastEx;
      do
      {
        lastEx = null;
        try
        {
          StartMotionTask(axisPosition);
        }
        catch (PositioningException exc)
        {
          Logger.Error("CalraLin.Positioning.SECAC.Trace", "Error: StartMotionTask failed on trial " + trial + "(" + exc.Message + ") for axis " + AxisIndex + ", resetting controller...");
          lock (_startTaskSyncObject)
          {
            
            ReenableHardware();
          }
          lastEx = exc;
          trial++;
          if (trial > _taskRetries) break;
          continue;
        }
        break;
      } while (true);
      if (lastEx != null) throw lastEx;
    }

    private void StartMotionTask(CALREFEN.Driver.Data.Positioning.AxisPosition axisPosition)
    {
      StartMotionTask(axisPosition, false); //no force HW access
    }
    private void StartMotionTask(CALREFEN.Driver.Data.Positioning.AxisPosition axisPosition, bool forceHWAccess)
    {
      lock (_startTaskSyncObject)
      {
        Logger.Information("CalraLin.Positioning.SECAC.Trace", "Axis " + AxisIndex + " moving to " + axisPosition.PositionValue, false);
        // Re-requesting the current target without forceHWAccess sends nothing and reports
        // completion immediately.
        if (_currentTargetAxisPosition != null && _currentTargetAxisPosition.PositionValue == axisPosition.PositionValue && forceHWAccess==false)
        {
          _currentTargetAxisPosition = axisPosition;
          FireMotionComplete();
          return;
        }
        // Computed against the previous target before it is replaced below. The position
        // plausibility filter relies on that direction.
        _currentMoveDirection = DetermineMoveDirection(axisPosition);
        PBPosTaskTelegram sendTelegram = new PBPosTaskTelegram();
        PBPosTaskTelegram receiveTelegram = new PBPosTaskTelegram();
        byte[] bytes = new byte[PBTelegram.Size()];

        //Check whether its a HW problem. For example, controller was turned off or error....
        GetControllerStatus();
        // A control word of 0 is taken to mean the controller is off, and it is re-enabled before
        // the task is sent.
        if (_controlWord == 0)
        {
          Logger.Error("CalraLin.Positioning.SECAC.Trace", "Error: Controller was off, reenabled in StartMotionTask of axis " + AxisIndex);
          ReenableHardware();
        }

        if(0x08 == (0x08 & _statusWord))
        {
          Logger.Error("CalraLin.Positioning.SECAC.Trace", "Error: Fault on controller in StartMotionTask for axis " + AxisIndex);
          ClearError();
          ReenableHardware();

          //after reenabling make sure that controller is ok
          GetControllerStatus();
          // The fault bit is read again after the reset, and the start is abandoned if it is still
          // set.
          if(0x08 == (0x08 & _statusWord))
          {
            throw new PositioningException(string.Format("Unable to start positioning task for device at address {0}. Failed to reset controller fault.".Localize(), ProfibusOffset));
          }
        }
        sendTelegram.SetData((int)axisPosition.PositionValue, (int)axisPosition.Velocity,
            (int)axisPosition.AccRamp, (int)axisPosition.DecRamp);
        lock (_pbSyncObject)
        {
          sendTelegram.SetStartBit(true);
          int elapsedTime = 0;
          // Keeps sending with the start bit set until the controller acknowledges. It allows
          // about 200 passes of 5 ms each, roughly 1 s plus bus time, before throwing.
          while (!receiveTelegram.IsAcknowledged())
          {
            _pbDevice.SendReceive(sendTelegram.GetBytes(), ref bytes, ProfibusOffset,SlaveId);
            receiveTelegram.SetBytes(bytes);
            if (elapsedTime++ > 200)
            {
              throw new PositioningException(string.Format("Unable to start positioning task for device at address {0}. Did not receive acknowledge.".Localize(), ProfibusOffset));
            }
            Thread.Sleep(5);
          }
        }
        lock (_pbSyncObject)
        {
          int elapsedTime = 0;
          sendTelegram.SetStartBit(false);
          // Then clears the start bit and waits for the acknowledgement to drop, with the same
          // limit.
          while (receiveTelegram.IsAcknowledged())
          {
            _pbDevice.SendReceive(sendTelegram.GetBytes(), ref bytes,ProfibusOffset,SlaveId);
            receiveTelegram.SetBytes(bytes);
            if (elapsedTime++ > 200)
            {
              throw new PositioningException(string.Format("Unable to start positioning task for device at address {0}. Failed to reset start bit.".Localize(), ProfibusOffset));
            }
            Thread.Sleep(5);
          }
          
        }

        //explicitly reset motion complete status for this new task
        MC = false;
        // Clearing these together lets ParseControllerStatus see the controller's next
        // motion-complete bit as a rising edge for this task.
        _lastMc = false;
        _mc = false;

        //activate positioning task for status poller...
        _positioningTaskActive = true;
        // Keeping the previous target gives GetPlausiblePositionValue the start of the travel
        // range.
        _lastTargetAxisPosition = _currentTargetAxisPosition;
        _currentTargetAxisPosition = axisPosition;
      }
    }

    private int DetermineMoveDirection(AxisPosition axisPosition)
    {
      // Example: previous target 100 and new target 250 return 1, 250 to 100 returns -1, and the
      // first task returns 0.
      if (_currentTargetAxisPosition == null) return 0;
      if (axisPosition.PositionValue == _currentTargetAxisPosition.PositionValue) return 0;
      else if (axisPosition.PositionValue > _currentTargetAxisPosition.PositionValue) return 1;
      else if (axisPosition.PositionValue < _currentTargetAxisPosition.PositionValue) return -1;
      return 0;
    }
    

    private void GetPlausiblePositionValue()
    {
      // Until a second task has started there is no start point, so every raw value is accepted.
      if (_lastTargetAxisPosition != null) //initial case check...
      {
        if (_currentMoveDirection == 0) //not moving, just inintializing...
        {
          _currentPositionValue = _currentPositionValueRaw;
        }
        // During a move, only raw values between the previous and current targets are taken.
        // Example: moving from 0 to 1000, a raw value of 500 is accepted, while 1200 or -3 keep
        // the previous value.
        if (_currentMoveDirection > 0 && _currentPositionValueRaw <= _currentTargetAxisPosition.PositionValue && _currentPositionValueRaw >= _lastTargetAxisPosition.PositionValue)
        {
          _currentPositionValue = _currentPositionValueRaw;
        }
        else if (_currentMoveDirection < 0 && _currentPositionValueRaw >= _currentTargetAxisPosition.PositionValue && _currentPositionValueRaw <= _lastTargetAxisPosition.PositionValue)
        {
          _currentPositionValue = _currentPositionValueRaw;
        }
      }
      else
      {
        _currentPositionValue = _currentPositionValueRaw;
      }
    }

    private void FireMotionComplete()
    {
      MC = true;
      _positioningTaskActive = false;
      // Signalled before the null check, so a timed MoveToPosition wait ends even without a stored
      // target.
      _taskFinished.Set();
      if (_currentTargetAxisPosition == null) return;
      Logger.Information("CalraLin.Positioning.SECAC.Trace", "Motion Complete for axis "
          + AxisIndex + ": " + CurrentPositionValue + " (targeted "
          + _currentTargetAxisPosition.PositionValue + ")", false);
      if (MotionComplete != null)
      {
        // The target is cloned so that overwriting PositionValue with the filtered actual position
        // leaves the stored target intact. Example: target 1000 reached at 998 reports 998.
        AxisPositionReachedEventArguments args = new AxisPositionReachedEventArguments((AxisPosition)_currentTargetAxisPosition.Clone());
        //use current position value for position value, not the requested value
        //the difference is determined by the controller...!
        args.AxisPosition.PositionValue = CurrentPositionValue;
        MotionComplete(this, args);
      }
    }

    private void ReenableHardware()
    {
      // Pauses the poller for the whole disable, 100 ms pause and enable sequence. The finally
      // block resumes it even if enabling throws.
      _reenablingHW = true;
      try
      {
        DisableHardware();
        System.Threading.Thread.Sleep(100);
        EnableHardware();
      }
      finally
      {
        _reenablingHW = false;
      }
    }

    public void Stop()
    {
      // Cleared first so the poller does not re-enable or restart the target while the stop is in
      // progress.
      _positioningTaskActive = false;
      PBFreetelegram sendTelegram = new PBFreetelegram();
      PBFreetelegram receiveTelegram = new PBFreetelegram();

      sendTelegram.SetObject(
          0,
          0x6040,
          0,
          0x02,
          0b00001011);

      sendTelegram.SetObject(
          1,
          0x6041,
          0,
          0x01,
          0);

      if (!SendFreeTelegram(sendTelegram, ref receiveTelegram, TimeOutMs))
      {
        throw new Exception(string.Format("Unable to stop controller at address {0}. PROFIBUS IO failed.".Localize(), this.ProfibusOffset));
      }
      // The controller is fully re-enabled after the pause, so new tasks can be started without
      // calling Enable again.
      Thread.Sleep(500); //if positioning task was active before, give the motor time to decelerate
      EnableHardware();
    }
  }
}
