namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerManagement
{
  using CALREFEN.Babel;
  using CALREFEN.Common.Extensions;
  using CALREFEN.Common.Logging;
  using CALREFEN.Composables;
  using System;

  /// <summary>
  /// Command to get feature set.
  /// </summary>
  [CommandAttribute("GetFeatureCmd", "GetFeatureCmd", "SpectrometerManagement", "Get the supported features as bitmask.")]
  public class GetFeatureCmd : DeviceCmdBase
  {
    /// <summary>
    /// All available features (proposal, not complete).
    /// </summary>
    [Flags]
    public enum Feature : uint
    {
      /// <summary>
      /// 10 µSec Integration Time Step available (1/100 ms)
      /// </summary>
      IntegStep_1_100                   = 0x00000001,

      /// <summary>
      /// Socketcommunication available (ITAB-Interface)
      /// </summary>
      SocketCommunication               = 0x00000002,

      /// <summary>
      /// Variable MTU size
      /// </summary>
      VariableMtu                       = 0x00000004,

      /// <summary>
      /// No summary text here; the log table in LogBitMask labels this bit "Measure Internal
      /// Voltage / Current".
      /// </summary>
      MeasureInternalVoltageCurrent     = 0x00000008,

      /// <summary>
      /// Digital Kanäle können mit Kanal 0xff alle gleichzeit gelesen / gesetzt werden
      /// </summary>
      ReadWriteAllDio                   = 0x00000010,

      /// <summary>
      /// Operation Behaviour 0x00 / 0x01 (Lampe an/aus schalten)
      /// </summary>
      OperationBehaviourLampOnOff       = 0x00000020,

      /// <summary>
      /// Einstellen der Lampenschaltzeit für PelbeVel-Modus
      /// </summary>
      OptoSwitchLampOnOffTime           = 0x00000040,

      /// <summary>
      /// PelbeVel Mode Available
      /// </summary>
      OptoModeAvailable                 = 0x00000080,

      /// <summary>
      /// PelbeVel Master Slave Mode
      /// </summary>
      OptoMasterSlave                   = 0x00000100,

      /// <summary>
      /// PelbeVel Reflection Mode (Level white and dark)
      /// </summary>
      OptoReflection                    = 0x00000200,

      /// <summary>
      /// PelbeVel Average Mode
      /// </summary>
      OptoAverage                       = 0x00000400,

      /// <summary>
      /// Descriptoren für Bootloader und Applikationsfirmware auslesbar
      /// </summary>
      BootloaderVersion                 = 0x00000800,

      /// <summary>
      /// Digital In Counter available
      /// </summary>
      DigitalCounter                    = 0x00001000,

      /// <summary>
      /// Triggerung
      /// </summary>
      Trigger                           = 0x00002000,

      /// <summary>
      /// Measurement delay in ms
      /// </summary>
      MeasDelay                         = 0x00004000,

      /// <summary>
      /// Get1WireIdent (GetIdChipSerialNumberCmd)
      /// </summary>
      IdentChip                         = 0x00008000,

      /// <summary>
      /// LCS Hardware
      /// </summary>
      LcsHw                             = 0x00010000,
    };


    /// <summary>
    /// Sets and gets feature set number.
    /// </summary>
    [Property("FeatureSetNo", "FeatureSetNo", "Parameter", "Get or set the featureset number.")]
    public uint FeatureSetNo { get; set; }

    /// <summary>
    /// Gets the feature bit mask.
    /// </summary>
    [Property("FeatureSetBitMask", "FeatureSetBitMask", "Parameter", @"Gets the feature set bit mask.
            Bit  0 - 10 µSec Integration Time Step available (1/100 ms)
            Bit  1 - Socketcommunication available (ITAB-Interface)
            Bit  2 - Variable MTU size
            Bit  3 - Measure Internal Voltage / Current
            Bit  4 – Digital Kanäle können mit Kanal 0xff alle gleichzeit gelesen / gesetzt werden
            Bit  5 – Operation Behaviour 0x00 / 0x01 (Lampe an/aus schalten)
            Bit  6 - Einstellen der Lampenschaltzeit für PelbeVel-Modus
            Bit  7 - PelbeVel Mode Available
            Bit  8 - PelbeVel Master Slave Mode
            Bit  9 - PelbeVel Reflection Mode (Level white and dark)
            Bit 10 - PelbeVel Average Mode
            Bit 11 - Descriptoren für Bootloader und Applikationsfirmware auslesbar
            Bit 12 - Digital In Counter available
            Bit 13 - Triggerung
            Bit 14 - Measurement delay in ms
            Bit 15 - Get1WireIdent (GetIdChipSerialNumberCmd)
            Bit 16 - LCS Hardware
            ", IsReadonly = true)]
    public uint FeatureSetBitMask { get; private set; }



    /// <summary>
    /// Initializes a new instance of the <see cref="GetFeatureCmd"/> class.
    /// </summary>
    public GetFeatureCmd()
      : base()
    {
      // CmdNr, CmdSubNr and the class byte together select this command on the device; changing
      // any of them addresses a different command.
      CmdNr = 0x00B0;
      CmdSubNr = 0x0D;
      CmdClassGet = 0x18;
      IsSetCmd = false;

      // Is this a supported feature?
      SetCmdBehaviourPossible = false;

      // Set up properties.
      FeatureSetNo = 0;

      // Both flags stay true here; the framing they control is handled by the base class, so reply
      // offsets below assume that framing.
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;
    }


    /// <summary>
    /// Can be overridden by command execution to add all relevant data.
    /// </summary>
    protected override void InsertOutgoingDataIntoProtocol()
    {
      // The feature set number is sent as four bytes in host byte order, matching the ToUInt32
      // read of the reply.
      _deviceComProtocol.Data = BitConverter.GetBytes(FeatureSetNo);
    }

    /// <summary>
    /// Interpretes the incoming data.
    /// </summary>
    /// <param name="dcp">The device communication protocol object.</param>
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // A reply shorter than four bytes cannot hold the mask, so it is rejected before
      // BitConverter would throw a less descriptive error.
      if (dcp.Data.Length < sizeof(uint))
      {
        throw new ArgumentException("Too few bytes in data block".Localize());
      }

      // Only the first four bytes are read; any extra bytes in the reply are ignored.
      FeatureSetBitMask = BitConverter.ToUInt32(dcp.Data, 0);

      // Logging runs before the wait handle is set, so the trace output is complete when the
      // caller resumes.
      LogBitMask(FeatureSetBitMask);

      // Setting this handle ends the wait for the reply; every successful path must reach it or
      // the command times out.
      _dataReceivingFinished.Set();
    }

    /// <summary>
    /// Traces one line per known flag set in the mask; bits with no table entry, including LcsHw,
    /// are never logged.
    /// </summary>
    private void LogBitMask(uint mask)
    {
      Logger.Trace(Constants.TraceSources.DeviceComTrace, $"{GetType()} got following features enabled:");

      new Tuple<Feature, string>[] {
        new Tuple<Feature, String>(Feature.IntegStep_1_100                 , "10 µSec Integration Time Step available (1/100 ms)"),
        new Tuple<Feature, String>(Feature.SocketCommunication             , "Socketcommunication available (ITAB-Interface)"),
        new Tuple<Feature, String>(Feature.VariableMtu                     , "Variable MTU size"),
        new Tuple<Feature, String>(Feature.MeasureInternalVoltageCurrent   , "Measure Internal Voltage / Current"),
        new Tuple<Feature, String>(Feature.ReadWriteAllDio                 , "Digital Kanäle können mit Kanal 0xff alle gleichzeit gelesen / gesetzt werden"),
        new Tuple<Feature, String>(Feature.OperationBehaviourLampOnOff     , "Operation Behaviour 0x00 / 0x01 (Lampe an/aus schalten)"),
        new Tuple<Feature, String>(Feature.OptoSwitchLampOnOffTime         , "Einstellen der Lampenschaltzeit für PelbeVel-Modus"),
        new Tuple<Feature, String>(Feature.OptoModeAvailable               , "PelbeVel Mode Available"),
        new Tuple<Feature, String>(Feature.OptoMasterSlave                 , "PelbeVel Master Slave Mode"),
        new Tuple<Feature, String>(Feature.OptoReflection                  , "PelbeVel Reflection Mode (Level white and dark)"),
        new Tuple<Feature, String>(Feature.OptoAverage                     , "PelbeVel Average Mode"),
        new Tuple<Feature, String>(Feature.BootloaderVersion               , "Descriptoren für Bootloader und Applikationsfirmware auslesbar"),
        new Tuple<Feature, String>(Feature.DigitalCounter                  , "Digital In Counter available"),
        new Tuple<Feature, String>(Feature.Trigger                         , "Trigger available"),
        new Tuple<Feature, String>(Feature.MeasDelay                       , "Measurement delay available"),
        new Tuple<Feature, String>(Feature.IdentChip                       , "Ident chip number available"),
      }.ForEach(delegate (Tuple<Feature, String> lf)
      {
        // Each entry tests a single bit, e.g. mask 0x00002001 logs IntegStep_1_100 and Trigger
        // only.
        if ((mask & (uint)lf.Item1) != 0)
        {
          Logger.Trace(Constants.TraceSources.DeviceComTrace, $"Feature {lf.Item1} enabled: {lf.Item2}");
        }
      });
    }
  }
}
