/*
 * Holds one snapshot of the instrument's live state: the running program, result count, instrument
 * status, step code, and pressure and leak readings with their units. Only this assembly can set
 * the values.
 */
namespace Tool.TestCenter.AppController.Composable.Ateq;

/// <summary>
/// Internal live status coming from modbus
/// </summary>
internal class AteqLiveStatus
{
    public int RunningProgram { get; internal set; }
    public ushort ResultCount { get; internal set; }
    public ushort InstrumentStatus { get; internal set; }
    public ushort StepCode { get; internal set; }
    public double Pressure { get; internal set; }
    public uint PressureUnit { get; internal set; }
    public double Leak { get; internal set; }
    public ushort LeakType { get; internal set; }
    public uint LeakUnit { get; internal set; }
}
