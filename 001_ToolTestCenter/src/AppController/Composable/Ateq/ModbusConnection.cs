/*
 * Wraps a serial port and a Modbus RTU master that talks to a single slave id. The constructor
 * only builds the port; PostSubcomponentsInit opens it and creates the master with five retries,
 * and PreSubcomponentsDeInit disposes the master and closes the port. Register reads and writes
 * swap the two bytes of each word in both directions, while coil writes go out unchanged. Every
 * bus method needs PostSubcomponentsInit to have run, because _master is unset until then.
 */
using System.IO.Ports;
using System.Linq;
using Modbus.Device;
using Modbus.Utility;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;

namespace Tool.TestCenter.AppController.Composable.Ateq;

public class ModbusConnection : InitializableComposableBase
{
    /// <summary>
    /// Protected and not readonly, so a derived class can replace the slave id after construction.
    /// </summary>
    protected byte _slaveId;
    protected readonly SerialPort _port;
    private IModbusSerialMaster _master;

    public ModbusConnection(
        byte slaveId,
        string portName)
        : this(slaveId, portName, 57600,
            Parity.Even, 8, StopBits.One)
    {
    }

    public ModbusConnection(
        byte slaveId,
        string portName,
        int baudRate,
        Parity parity,
        int dataBits,
        StopBits stopBits)
    {
        _slaveId = slaveId;
        _port = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
    }


    public override void PreSubcomponentsInit()
    {
    }

    public override bool PostSubcomponentsInit()
    {
        _port.Open();
        _master = ModbusSerialMaster.CreateRtu(_port);
        // Applies to every later request on this master.
        _master.Transport.Retries = 5;
        return _port.IsOpen;
    }

    public override void PreSubcomponentsDeInit()
    {
        _master?.Dispose();
        _master = null;
        _port?.Close();
    }

    protected ushort ReadRegister(ushort address)
    {
        // Reads a block of one register and returns its only word.
        return ReadRegisters(address, 1)[0];
    }

    protected ushort[] ReadRegisters(ushort address, ushort count)
    {
        return FixByteOrder(_master.ReadHoldingRegisters(_slaveId, address, count));
    }

    protected void WriteRegister(ushort address, ushort value)
    {
        _master.WriteSingleRegister(_slaveId, address, FixByteOrder(value));
    }

    protected void WriteRegisters(ushort address, ushort[] data)
    {
        _master.WriteMultipleRegisters(_slaveId, address, FixByteOrder(data));
    }

    protected void WriteCoil(ushort address, bool value)
    {
        _master.WriteSingleCoil(_slaveId, address, value);
    }

    private static ushort FixByteOrder(ushort value)
    {
        // Swaps the high and low bytes, e.g. 0x1234 becomes 0x3412. Applying it twice restores the
        // value, which is why the same helper serves both reads and writes.
        return (ushort)(((value & 0xFF) << 8) | ((value >> 8) & 0xFF));
    }

    private static ushort[] FixByteOrder(ushort[] registers)
    {
        return registers.Select(FixByteOrder).ToArray();
    }
}
