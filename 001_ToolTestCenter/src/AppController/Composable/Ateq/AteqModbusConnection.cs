/*
 * Drives a leak and pressure test instrument over Modbus RTU on a serial port, and can fall back
 * to a simulation mode. PreSubcomponentsInit copies the configured slave id, port and baud rate
 * into the base serial port and decides whether to simulate. PostSubcomponentsInit then opens the
 * port through the base class, unless the connection is simulated. Every command, result and
 * parameter method goes through private wrappers that turn the typed addresses into register
 * numbers. Once _isSimul is set, those wrappers skip the bus: reads return zeros and writes do
 * nothing. Register calls need PostSubcomponentsInit to have run first, because the base Modbus
 * master is created there.
 */
using System;
using System.IO.Ports;
using System.Linq;
using Modbus.IO;
using Modbus.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Exceptions;
using System.Threading;
using System.Diagnostics;
using Tool.TestCenter.Core;
using CALREFEN.Babel;

namespace Tool.TestCenter.AppController.Composable.Ateq;

[ComposableType(ComposableKind.Generic, "AteqModbus RS232")]
public class AteqModbusConnection : ModbusConnection, IConnection
{
    /// <summary>
    /// Set only during the two init steps and never cleared afterwards; every private bus wrapper
    /// and several public methods check it before touching the bus.
    /// </summary>
    private bool _isSimul;
    #region IConnection

    /// <summary>
    /// Default 1; copied into the base _slaveId during PreSubcomponentsInit, so it only takes
    /// effect on the next init.
    /// </summary>
    [Property("SlaveId", "Slave id", "Hardware Reference", "The slave ID of the communication partner on the bus.", 1,
        IsVisible = true)]
    public byte SlaveId { get; set; }

    /// <summary>
    /// Starts with an empty choice list; RefreshConfigurationProperties fills it with the serial
    /// ports present on the machine.
    /// </summary>
    [Property("MuxComPort", "COM Port", "Hardware Reference", "Defines the COM port used for communication with the device.",
        AvailableValues = new object[] { },
        IsVisible = true, EditorType = CALREFEN.Common.Constants.EditorType.ComboBoxWithCustomEntry)]
    public string SerialPort { get; set; }

    /// <summary>
    /// Default 57600 and read-only in the editor; PreSubcomponentsInit assigns it to the port,
    /// which overrides the baud rate passed to the constructor.
    /// </summary>
    [Property("MuxBaudRate", "Baud rate", "Hardware Reference", "Defines the baud rate used for communication with the device.",
        57600,
        IsVisible = true, IsReadonly = true,
        AvailableValues = new object[] { 2400, 4800, 9600, 19200, 28800, 57600, 115200 }, EditorType = CALREFEN.Common.Constants.EditorType.ComboBoxWithCustomEntry)]
    public int MuxBaudRate { get; set; }

    /// <summary>
    /// Slave 1 and COM1 are only placeholders for the port object; the configured values replace
    /// them in PreSubcomponentsInit.
    /// </summary>
    public AteqModbusConnection() : this(1, "COM1")
    {
    }

    /// <summary>
    /// Fixes the frame to 8 data bits, even parity and one stop bit; only baud rate, port name and
    /// slave id are changed later.
    /// </summary>
    public AteqModbusConnection(byte slaveId, string portName) : base(slaveId, portName, 57600, Parity.Even, 8, StopBits.One)
    {
    }

    public override void PreSubcomponentsInit()
    {
        _port.BaudRate = MuxBaudRate;
        _slaveId = SlaveId;
        // A missing port name is always an error, even when simulation is allowed.
        if (String.IsNullOrEmpty(SerialPort))
        {
            throw new NotInitializedException(UniqueID, "Serial port not configured".Localize(), this.Name);
        }
        _port.PortName = SerialPort;
        // A configured port that the OS does not list becomes simulation only when the test
        // manager's AteqPressureMustBeSimulated flag is on; otherwise init fails.
        if (!System.IO.Ports.SerialPort.GetPortNames().ToList().Contains(SerialPort))
        {
            if (TestCenterTestManager.Instance.AteqPressureMustBeSimulated)
            {
                _isSimul = true;
            }

            if (!_isSimul)
            {
                throw new NotInitializedException(UniqueID, "Serial port " + SerialPort + " not available", this.Name);
            }
        }
    }

    public override bool PostSubcomponentsInit()
    {
        // In simulation the base master is never created, so from here on only the
        // _isSimul-guarded wrappers can be used safely.
        if (_isSimul) return true;

        bool ok = base.PostSubcomponentsInit();
        // If the base reports the port as not open and simulation is allowed, the connection
        // switches to simulation and still reports success.
        if (!ok && TestCenterTestManager.Instance.AteqPressureMustBeSimulated)
        {
            _isSimul = true;
            ok = true;
        }

        return ok;
    }
    
    public override bool RefreshConfigurationProperties()
    {
        base.RefreshConfigurationProperties();
        // get all COM Ports Names 
        var prop = ComposableProperties.Single(x => x.Name == "MuxComPort");
        var ports = System.IO.Ports.SerialPort.GetPortNames().ToList();
        // Keeps the configured port selectable even when it is not plugged in; a null value is
        // added as an empty string.
        if (!ports.Contains(SerialPort))
        {
            ports.Add(SerialPort ?? string.Empty);   //  please do not remove ?? string.Empty => CSC warning - Possible null reference assignment to a non-nullable type from property
        }
        // The list is replaced only when its length differs, so a list of the same length is left
        // as it is.
        if (prop.AvailableValues.Length != ports.Count)
        {
            prop.AvailableValues = ports.ToArray();
        }
        return true;
    }

    #endregion

    #region Command Functions

    public void SetProgram(byte value)
    {
        // The byte is widened to one register word; the base class swaps its bytes before sending.
        WriteRegister(AteqWordAddress.WriteProgramSelection, value);
    }

    public byte GetProgram()
    {
        // Convert.ToByte throws OverflowException if the register holds more than 255; in
        // simulation this returns 0.
        return Convert.ToByte(ReadRegister(AteqWordAddress.ReadProgramSelection));
    }

    public void SetProgramName(string name)
    {
        // Characters outside ASCII are encoded as '?' by Encoding.ASCII.
        var bytes = System.Text.Encoding.ASCII.GetBytes(name);
        // Rounds the byte count up to whole words, e.g. "ABC" has 3 bytes, giving 2 words and a
        // 4-byte buffer whose last byte stays zero.
        int lengthInWords = Convert.ToInt32(Math.Ceiling(bytes.Length / 2d));
        var buff = new byte[lengthInWords * 2];
        Array.Copy(bytes, buff, bytes.Length);
        // One extra word is left at zero after the text, so an empty name still writes a single
        // zero word.
        var words = new ushort[lengthInWords + 1];
        for (int i = 0; i < lengthInWords; i++)
        {
            // On a little-endian host the first character of each pair goes into the low byte,
            // e.g. "AB" becomes 0x4241; the base byte swap then sends it as 0x4142, first
            // character first.
            words[i] = BitConverter.ToUInt16(buff, (i * 2));
        }
        WriteRegisters(AteqWordAddress.ReadWriteProgramName, words);
    }


    public void StartProgram()
    {
        // Sets the Start coil; the bit is not cleared here.
        WriteCoil(AteqBitAddress.Start, true);
    }

    public void StopProgram()
    {
        // Stopping uses the Reset coil, not a separate stop bit.
        WriteCoil(AteqBitAddress.Reset, true);
    }

    /// <summary>
    /// Polls the step register every 100 ms, blocking the calling thread. When not is false it
    /// waits until the step equals destStep; when true it waits until the step differs from it. It
    /// returns whether the last read met the condition. At least one read always happens, and the
    /// wait can run over by one poll, e.g. timeoutSec 2 gives about 20 reads over roughly 2 s,
    /// while timeoutSec 0 still reads once after 100 ms. In simulation it returns true at once.
    /// </summary>
    public bool WaitForStep(bool not, AteqCycleStep destStep, long timeoutSec)
    {
        if (_isSimul) return true;

        long timeoutMilliSeconds = (timeoutSec * 1000);
        var sw = Stopwatch.StartNew();
        if (not)
        {
            AteqCycleStep currStep;
            do
            {
                Thread.Sleep(100);
                currStep = (AteqCycleStep)ReadRegister(AteqWordAddress.ReadStepCode);
            } while ((currStep == destStep) && (sw.ElapsedMilliseconds <= timeoutMilliSeconds));  // Until the current step is not the long waited destination step or the timeout expired
            return currStep != destStep;
        }
        else
        {
            AteqCycleStep currStep;
            do
            {
                Thread.Sleep(100);
                currStep = (AteqCycleStep)ReadRegister(AteqWordAddress.ReadStepCode);
            } while ((currStep != destStep) && (sw.ElapsedMilliseconds <= timeoutMilliSeconds));  // Until the current step is the long waited destination step or the timeout expired
            return currStep == destStep;
        }
    }

    #endregion

    #region Results Functions

    public AteqAlarmCode GetLastAlarmCode()
    {
        // The raw register word is cast to the enum without a range check.
        return (AteqAlarmCode)ReadRegister(AteqWordAddress.LastResultAlarmCode);
    }

    /// <summary>
    /// Returns null when an alarm is set or the result FIFO is empty, which includes every call in
    /// simulation because GetResultCount then returns 0. Otherwise it joins the high and low
    /// registers and scales the result down, e.g. high 0x0001 and low 0x86A0 give 100000, which is
    /// 100.0. Alarm, count and value come from separate bus reads.
    /// </summary>
    public double? GetLastPressure(out AteqAlarmCode alarm)
    {
        alarm = GetLastAlarmCode();
        if (alarm != AteqAlarmCode.None)
        {
            return null;
        }
        if (GetResultCount() == 0)
        {
            return null;
        }
        var highPart = ReadRegister(AteqWordAddress.LastResultPressureHighPart);
        var lowPart = ReadRegister(AteqWordAddress.LastResultPressureLowPart);
        return ModbusUtility.GetUInt32(highPart, lowPart) / 1000.0; // The real measure is multiplied by 1000 to avoid decimals.
    }

    public AteqUnit GetLastPresureUnit()
    {
        // Two registers form a 32-bit unit code, high word first; nothing checks it against the
        // enum's defined values.
        var highPart = ReadRegister(AteqWordAddress.LastResultPressureUnitHighPart);
        var lowPart = ReadRegister(AteqWordAddress.LastResultPressureUnitLowPart);
        return (AteqUnit)ModbusUtility.GetUInt32(highPart, lowPart);
    }

    // Global Leak
    public double? GetLastLeak(out AteqAlarmCode alarm)
    {
        // Same checks and scaling as GetLastPressure, but reads the leak registers; simulation
        // again yields null.
        alarm = GetLastAlarmCode();
        if (alarm != AteqAlarmCode.None)
        {
            return null;
        }
        if (GetResultCount() == 0)
        {
            return null;
        }
        var highPart = ReadRegister(AteqWordAddress.LastResultLeakHighPart);
        var lowPart = ReadRegister(AteqWordAddress.LastResultLeakLowPart);
        return ModbusUtility.GetUInt32(highPart, lowPart) / 1000.0; // The real measure is multiplied by 1000 to avoid decimals
    }

    public AteqUnit GetLastLeakUnit()
    {
        // Same high/low combination as the pressure unit, read from the leak unit registers.
        var highPart = ReadRegister(AteqWordAddress.LastResultLeakUnitHighPart);
        var lowPart = ReadRegister(AteqWordAddress.LastResultLeakUnitLowPart);
        return (AteqUnit)(ModbusUtility.GetUInt32(highPart, lowPart));
    }

    #endregion

    #region Measurements Fifo functions
    public ushort GetResultCount()
    {
        // Returning 0 in simulation is what makes the GetLast* value methods return null.
        if (_isSimul) return 0;

        return ReadRegister(AteqWordAddress.ReadFifoResultCount);
    }

    public void ClearResults()
    {
        // Writing the FifoReset coil clears the stored results on the instrument; in simulation
        // nothing happens.
        if (!_isSimul)
        {
            WriteCoil(AteqBitAddress.FifoReset, true);
        }
    }
    #endregion

    #region Parameter Functions

    /// <summary>
    /// Parameter access is a request and reply on the instrument's own program. The current program
    /// is written to the parameter program selection, then [1, parameter id] is written to
    /// ReadParameters, then three words are read back as [echoed id, low word, high word]. If the
    /// echoed id does not match, the result is NaN. Otherwise, e.g. [id, 0x86A0, 0x0001], the value
    /// is 100000 / 1000 = 100.0.
    /// </summary>
    public double GetParameter(AteqParameter parameter)
    {
        byte program = GetProgram();
        WriteRegisters(AteqWordAddress.WriteParameterProgramSelection, new ushort[] { program });
        var writedPar = (ushort)parameter;
        WriteRegisters(AteqWordAddress.ReadParameters, new[] { (ushort)1, writedPar });
        var readPar = ReadRegisters(AteqWordAddress.ReadParameters, 3);
        if (writedPar != readPar[0])
        {
            return double.NaN;
        }
        // Note the order here: index 2 is the high word and index 1 the low word.
        return (long)ModbusUtility.GetUInt32(readPar[2], readPar[1]) / 1000.0;
    }

    // set the measuring unit for material capacity
    public void SetParameter(AteqParameter parameter, AteqUnit unit)
    {
        // Writes [1, parameter id, low word, high word] for the current program. Unit codes are
        // sent as they are, without the ×1000 scaling, e.g. unit 5 is sent as val1 5 and val2 0 on
        // a little-endian host.
        byte program = GetProgram();
        WriteRegisters(AteqWordAddress.WriteParameterProgramSelection, new ushort[] { program });
        var writedPar = (ushort)parameter;
        var valArray = BitConverter.GetBytes((uint)unit);
        ushort val1 = BitConverter.ToUInt16(valArray, 0);
        ushort val2 = BitConverter.ToUInt16(valArray, 2);
        WriteRegisters(AteqWordAddress.WriteParameters, new[] { (ushort)1, writedPar, val1, val2 });
    }

    // set the test type
    public void SetParameter(AteqParameter parameter, AteqTestType testType)
    {
        // The test type is sent through the double overload, so it is scaled too: type 2 is
        // written as 2000.
        SetParameter(parameter, (double)(uint)testType);
    }

    /// <summary>
    /// Uses the same request layout as the unit overload, but with the value scaled by 1000.
    /// </summary>
    public void SetParameter(AteqParameter parameter, double value)
    {
        byte program = GetProgram();
        WriteRegisters(AteqWordAddress.WriteParameterProgramSelection, new ushort[] { program });
        var writedPar = (ushort)parameter;
        // The cast to uint drops the fraction, e.g. 1.2345 gives 1234.5 and is sent as 1234.
        var valArray = BitConverter.GetBytes((uint)(value * 1000.0));   // The real measure is multiplied by 1000 to avoid decimals.
        ushort val1 = BitConverter.ToUInt16(valArray, 0);
        ushort val2 = BitConverter.ToUInt16(valArray, 2);
        WriteRegisters(AteqWordAddress.WriteParameters, new[] { (ushort)1, writedPar, val1, val2 });
    }
    #endregion

    // useful to simulate Modbus methods
    private ushort ReadRegister(AteqWordAddress address)
    {
        // Each private wrapper hides the base method with the same name and turns the enum into a
        // register number. Here a simulated read gives 0.
        if (_isSimul) return 0;

        return base.ReadRegister((ushort)address);
    }

    // useful to simulate Modbus methods
    private ushort[] ReadRegisters(AteqWordAddress address, ushort count)
    {
        // In simulation this returns a single zero word, whatever count was asked for.
        if (_isSimul) return new ushort[1];

        return base.ReadRegisters((ushort)address,count);
    }

    // useful to simulate Modbus methods
    private void WriteRegisters(AteqWordAddress address, ushort[] values)
    {
        // In simulation the write is dropped.
        if (_isSimul) return;

        base.WriteRegisters((ushort)(address),values);
    }

    // useful to simulate Modbus methods
    private void WriteRegister(AteqWordAddress address, ushort value)
    {
        // In simulation the write is dropped.
        if (_isSimul) return;

        base.WriteRegister((ushort)(address),value);
    }

    // useful to simulate Modbus methods
    private void WriteCoil(AteqBitAddress address, bool value)
    {
        // In simulation the coil write is dropped.
        if (_isSimul) return;

        base.WriteCoil((ushort)address,value);
    }

    /// <summary>
    /// Reports the configured port; assignments are ignored.
    /// </summary>
    public string DeviceAddress { get => SerialPort; set { } }

    /// <summary>
    /// Always reports Simulated, whatever the value of _isSimul.
    /// </summary>
    public DeviceConnectionType ConnectionType => DeviceConnectionType.Simulated;

    /// <summary>
    /// The port is chosen only through configuration, never by scanning.
    /// </summary>
    public bool CanScanForDeviceAddress => false;

    public bool CanChangeDeviceAddress => false;
}
