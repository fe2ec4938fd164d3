namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerManagement
{
  using CALREFEN.Babel;
  using CALREFEN.Composables;
  using System;

  /// <summary>
  /// Get spectral sensitivity command.
  /// </summary>
  [CommandAttribute("GetSpectralSensitivityCmd", "GetSpectralSensitivityCmd", "SpectrometerManagement", "Get the spectral sensitivity.")]
  public class GetSpectralSensitivityCmd : DeviceCmdBase
  {
    /// <summary>
    /// Running total of payload bytes announced by data frames, compared against the total length
    /// to detect completion.
    /// </summary>
    private uint _receivedDataSize;

    /// <summary>
    /// Set by the class 9 closing frame; completion needs both this and a full byte count, in
    /// either arrival order.
    /// </summary>
    private bool _lastFrameReceived;

    /// <summary>
    /// Reassembly buffer sized from the first data frame's total length; later frames must announce
    /// the same total.
    /// </summary>
    private byte[] _buffer;

    /// <summary>
    /// Gets the values.
    /// </summary>
    [Property("Values", "Values", "Parameter", "Gets the values.", IsReadonly = true)]
    public double[] Values { get; private set; }

    /// <summary>
    /// Gets the label.
    /// </summary>
    [Property("Label", "Label", "Parameter", "Gets the unit name as string.", IsReadonly = true)]
    public string Label { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="GetSpectralSensitivityCmd"/> class.
    /// </summary>
    public GetSpectralSensitivityCmd()
      : base()
    {
      // Set parameter to instantiate the right instance.
      CmdNr = 0x00B0;
      CmdClassGet = 0x15;
      CmdSubNr = 0x0C;

      IsSetCmd = false;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      // Set up data.
      Values = null;
      _buffer = null;
      _deviceComProtocol.Data = new byte[0];
      TimeoutMs = 5000;
    }

    /// <summary>
    /// Starts the request.
    /// </summary>
    public override void StartRequest()
    {
      // Per-transfer state is cleared after the base start so a repeated request never mixes
      // frames from an earlier transfer.
      base.StartRequest();

      _buffer = null;
      _receivedDataSize = 0;
      _lastFrameReceived = false;

      Values = null;
    }

    /// <summary>
    /// Can be overridden by command execution to add all relevant data.
    /// </summary>
    protected override void InsertOutgoingDataIntoProtocol()
    {
      // empty.
    }

    /// <summary>
    /// Interpretes the incoming data.
    /// </summary>
    /// <param name="dcp">The device communication protocol object.</param>
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // Frames of other command classes leave this false and are ignored without completing the
      // command.
      bool isFinished = false;

      // Class 5 frames carry a 10-byte header: total length (4), write offset (4), chunk length
      // (2), then the chunk.
      if (dcp.CommandClass == 5)
      {
        // sanity check
        if (dcp.Data.Length < 10)
        {
          // Frames too short for the header are dropped silently rather than failing the whole
          // transfer.
          return;
        }

        uint totalDataLength = BitConverter.ToUInt32(dcp.Data, 0);
        uint currentRecvIndex = BitConverter.ToUInt32(dcp.Data, 4);
        ushort currentRecvDataLength = BitConverter.ToUInt16(dcp.Data, 8);

        if (_buffer == null)
        {
          // A zero total gives an empty buffer; CreateResult then returns without setting Values.
          _buffer = new byte[totalDataLength];
        }
        else if (_buffer.Length != totalDataLength)
        {
          // Invalid Reception! Drop current buffer
          return;
        }

        // The sums are widened to ulong so offset plus length cannot wrap past the total; e.g.
        // total 100, offset 96, length 8 is refused.
        if ((currentRecvDataLength > 0) &&
            ((ulong)totalDataLength >= ((ulong)currentRecvIndex + currentRecvDataLength)) &&
            ((dcp.Data.Length - 10) >= currentRecvDataLength))
        {
          Array.Copy(dcp.Data, 10, _buffer, currentRecvIndex, currentRecvDataLength);
        }

        // The count grows even when the chunk was refused above, so completion tracks announced
        // lengths, not bytes copied.
        _receivedDataSize += currentRecvDataLength;

        if (_lastFrameReceived && (_receivedDataSize == totalDataLength))
        {
          isFinished = true;
        }
      }
      else if (dcp.CommandClass == 9)
      {
        // Status is taken from the closing frame only.
        Status = dcp.Status;

        if (dcp.Data.Length < sizeof(uint))
        {
          throw new ArgumentException("Too few bytes in data block".Localize());
        }

        uint totalDataLength = BitConverter.ToUInt32(dcp.Data, 0);

        // The closing frame repeats the total length; if data frames are still outstanding, the
        // last one of them completes the command.
        _lastFrameReceived = true;

        if (_receivedDataSize == totalDataLength)
        {
          isFinished = true;
        }
      }

      if (isFinished)
      {
        // With no payload received, Values stays null and Label keeps its previous value.
        if (_receivedDataSize > 0)
        {
          CreateResult();
        }

        // Cleared before the handle is set so the waiting caller sees no message pending.
        MessageInPipe = false;

        _dataReceivingFinished.Set();
      }
    }

    /// <summary>
    /// Buffer layout: Int16 value count, that many 4-byte floats, then a 20-byte unit label; e.g.
    /// count 3 puts the label at byte 14 and needs 34 bytes.
    /// </summary>
    private void CreateResult()
    {
      var len = _buffer.Length;

      if (len == 0)
      {
        return;
      }

      if (len < sizeof(short))
      {
        throw new Exception(string.Format("Resulting buffer to small", new object[] { }));
      }

      // Get number of values.
      Int16 valueCount = BitConverter.ToInt16(_buffer, 0);

      // A negative count would give a negative array size and label offset, so it is rejected
      // here.
      if (valueCount < 0)
      {
        throw new Exception(string.Format("Invalid number of values ({0})", valueCount));
      }

      // The byte after the spectral function values contain the string length which should usually be 20. The unit string will be added after the 20 bytes.
      int posUnit = sizeof(Int16) + (valueCount * sizeof(float));

      int posToStay = posUnit + 20;

      if (len < posToStay)
      {
        throw new Exception(string.Format("Resulting buffer to small (available {0}, expected {1})", len, posToStay));
      }

      // Get values
      Values = new double[valueCount];

      for (int i = 0, pos = sizeof(Int16); i < valueCount; ++i, pos += sizeof(float))
      {
        Values[i] = BitConverter.ToSingle(_buffer, pos);
      }

      // Get strings
      var enc = new System.Text.UTF8Encoding();

      // The label field is fixed at 20 bytes and decoded as UTF-8, then cut at the first NUL.
      Label = enc.GetString(_buffer, posUnit, 20);

      // Cut down string at first 0 code
      int trimAt = Label.IndexOf('\0');

      if (trimAt >= 0)
      {
        Label = Label.Substring(0, trimAt);
      }
    }
  }
}
