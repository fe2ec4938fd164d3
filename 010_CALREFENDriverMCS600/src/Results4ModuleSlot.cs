namespace CALREFEN.Driver.MCS600
{
  using System;

  /// <summary>
  /// handling of the sampling and background results of a single spectrometer
  /// </summary>
    internal class Results4ModuleSlot
  {
    internal double[] _sampleValues;
    internal double[] _bypassValues;
    internal DateTime _sampleTime;
    internal DateTime _bypassTime;
    internal uint _bypassSlotIndex;
    internal bool _hasBypass;
    internal DateTime _startTime;
    internal int _errorCount;

    public Results4ModuleSlot()
    {
    }
  }
}
