namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerDebug
{
  using CALREFEN.Babel;
  using CALREFEN.Composables;
  using System;

  /// <summary>
  /// Command to execute unit test.
  /// </summary>
  [CommandAttribute("ExecuteUnitTestCmd", "ExecuteUnitTestCmd", "SpectrometerDebug", "Command to execute an unit test on the hardware.")]
  public class ExecuteUnitTestCmd : DeviceCmdBase
  {
    /// <summary>
    /// Gets or sets the test number.
    /// </summary>
    [Property("TestNumber", "TestNumber", "Parameter", "The test number to call.")]
    public UInt16 TestNumber { get; set; }

    /// <summary>
    /// Gets or sets the test subnumber.
    /// </summary>
    [Property("TestSubNumber", "TestSubNumber", "Parameter", "The test subnumber to call.")]
    public UInt16 TestSubNumber { get; set; }

    /// <summary>
    /// Gets the failure test number.
    /// </summary>
    [Property("FailureTestNumber", "FailureTestNumber", "Parameter", "Gets the failure test number.", IsReadonly = true)]
    public UInt16 FailureTestNumber { get; private set; }

    /// <summary>
    /// Gets the failure test subnumber.
    /// </summary>
    [Property("FailureTestSubNumber", "FailureTestSubNumber", "Parameter", "Gets the failure test subnumber.", IsReadonly = true)]
    public UInt16 FailureTestSubNumber { get; private set; }


    /// <summary>
    /// Gets the failure position.
    /// </summary>
    [Property("FailurePosition", "FailurePosition", "Parameter", "Gets the failure position.", IsReadonly = true)]
    public UInt16 FailurePosition { get; private set; }


    /// <summary>
    /// Initializes a new instance of the <see cref="ExecuteUnitTestCmd"/> class.
    /// </summary>
    public ExecuteUnitTestCmd()
      : base()
    {
      // Test number and subnumber are sent; the reply echoes them and adds where the test failed.
      CmdNr = 0x00B0;
      CmdSubNr = 0xC3;
      CmdClassSet = 0x19;
      IsSetCmd = true;

      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      // Set up data.
      TestNumber = 0;
      TestSubNumber = 0;
      FailureTestNumber = 0;
      FailureTestSubNumber = 0;
      FailurePosition = 0;

      // Fixed four-byte buffer reused on every send; InsertOutgoingDataIntoProtocol overwrites it
      // in place.
      _deviceComProtocol.Data = new byte[4];
    }


    /// <summary>
    /// Can be overridden by command execution to add all relevant data.
    /// </summary>
    protected override void InsertOutgoingDataIntoProtocol()
    {
      // Writes into the existing buffer, so it must stay at least four bytes long.
      var data = _deviceComProtocol.Data;

      // Each UInt16 is copied in host byte order: number at offset 0, subnumber at offset 2.
      Array.Copy(BitConverter.GetBytes(TestNumber)    , 0, data, 0, sizeof(UInt16));
      Array.Copy(BitConverter.GetBytes(TestSubNumber) , 0, data, 2, sizeof(UInt16));
    }

    /// <summary>
    /// Interpretes the incoming data.
    /// </summary>
    /// <param name="dcp">The device communication protocol object.</param>
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // Five UInt16 fields make a ten-byte minimum reply.
      if (dcp.Data.Length < 5 * sizeof(UInt16))
      {
        throw new ArgumentException("To few bytes in data block".Localize());
      }

      // The echoed test numbers overwrite the request properties, so a later send repeats whatever
      // the device returned.
      TestNumber = BitConverter.ToUInt16(dcp.Data, 0);
      TestSubNumber = BitConverter.ToUInt16(dcp.Data, 2);
      FailureTestNumber = BitConverter.ToUInt16(dcp.Data, 4);
      FailureTestSubNumber = BitConverter.ToUInt16(dcp.Data, 6);
      FailurePosition = BitConverter.ToUInt16(dcp.Data, 8);

      _dataReceivingFinished.Set();
    }
  }
}
