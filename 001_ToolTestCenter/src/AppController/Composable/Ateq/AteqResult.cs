/*
 * Holds one finished test result: program, test type, relay state, alarm code, and pressure and
 * leak values with their units. The values can be written only inside this assembly.
 */
namespace Tool.TestCenter.AppController.Composable.Ateq;

/// <summary>
/// Internal result coming from modbus
/// </summary>
internal class AteqResult
{
    public int RunningProgram { get; internal set; }
    public ushort TestType { get; internal set; }
    public ushort RelaysRead { get; internal set; }
    public ushort AlarmCode { get; internal set; }
    public double Pressure { get; internal set; }
    public uint PressureUnit { get; internal set; }
    public double Leak { get; internal set; }
    public uint LeakUnit { get; internal set; }
}
