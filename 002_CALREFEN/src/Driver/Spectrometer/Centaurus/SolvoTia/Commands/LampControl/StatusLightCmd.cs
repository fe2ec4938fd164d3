using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  /// <summary>
  /// IDL_CO_SetStatusLight   = 0x2309
  /// IDL_CO_GetStatusLight   = 0x2308  
  /// LED status: [Rot][Grün][Blau][Cyan][Magenta][Gelb][Weiß]
  /// CALREFEN.LED.StatusLight (green LED):
  /// red   1 1 1 0 0 0 0
  /// green 0 0 0 0 0 0 0
  /// blue  0 0 0 1 1 1 1
  /// 
  /// CALREFEN.LED.StatusLight (blue LED):
  /// red   1 1 1 0 0 0 0
  /// green 0 0 0 0 0 0 0
  /// blue  0 0 0 1 1 1 1
  /// 
  /// System ready LED.StatusLight:
  /// red   1 1 1 0 0 0 0
  /// green 0 0 0 0 0 0 0
  /// blue  0 0 0 1 1 1 1
  /// </summary>
  [Command("StatusLightCmd", "StatusLightCmd", "LED", "Set the state of an LED (color and mode).")]
  public class StatusLightCmd : DeviceCmdBase
  {
    #region StatusLightColor enum

    /// <summary>
    /// This enum defines the available LED colors
    /// </summary>
    public enum StatusLightColor : byte
    {
      /// <summary>
      /// The values are sent on the wire as-is, so changing a number changes the device command.
      /// </summary>
      Off = 0x00,
      Red = 0x01,
      Green = 0x02,
      Blue = 0x03,
      Cyan = 0x04, //Blau+Grün
      Magenta = 0x05, //Rot+Blau
      Yellow = 0x06, //Grün+Rot
      White = 0x07  //Alle
    }
    #endregion

    #region StatusLightMode enum

    /// <summary>
    /// This enum defines the available LED modes
    /// </summary>
    public enum StatusLightMode : byte
    {
      On = 0x00,
      Blink2Hz = 0x01
    }
    #endregion

    #region Construtor
    /// <summary>
    /// Sets or reads an LED colour and mode; the defaults, Off and steady, send a dark LED.
    /// </summary>
    public StatusLightCmd()
    {
      CmdNr = 0xB0;       // StatusLight          =  176,
      CmdSubNr = 0x09;    // StatusLight          =    9,
      CmdClassGet = 0x18;
      CmdClassSet = 0x19;

      IsSetCmd = true;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      Mode = StatusLightMode.On;
      Color = StatusLightColor.Off;
    }
    #endregion

    #region Public properties
    [Property("Color", "Color", "Parameter", @"The color of the LED. (Red = 1 | Green = 2 | Blue = 3 | Cyan = 4 | Magenta = 5 | Yellow = 6 | White = 7)")]
    public StatusLightColor Color { get; set; }
    [Property("Mode", "Mode", "Parameter", @"The light mode of the LED. (On = 0 | Blink 2Hz = 1)")]
    public StatusLightMode Mode { get; set; }
    #endregion

    #region Overrides
    protected override void InsertOutgoingDataIntoProtocol()
    {
      // Set payload order is colour first, then mode.
      _deviceComProtocol.Data = IsSetCmd ? new byte[2] { (byte)Color, (byte)Mode } : new byte[0];
    }

    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      if (dcp.Data.Length < 2)                // StatusLightColor und StatusLightMode                 
        throw new ArgumentException("Too few bytes in data block".Localize());

      // Unknown colour bytes fall back to Off rather than becoming undefined enum values.
      Color = (StatusLightColor)(Enum.IsDefined(typeof(StatusLightColor), dcp.Data[0]) ? dcp.Data[0] : 0);
      // Unknown mode bytes fall back to On, meaning steady light.
      Mode = (StatusLightMode)(Enum.IsDefined(typeof(StatusLightMode), dcp.Data[1]) ? dcp.Data[1] : 0);

      _dataReceivingFinished.Set();
    }
    #endregion
  }
}
