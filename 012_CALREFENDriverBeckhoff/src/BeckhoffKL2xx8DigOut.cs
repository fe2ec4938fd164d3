/*
 * Drives a Beckhoff digital output clamp of up to 8 bits as a single output channel, caching the
 * logical bit state in _bitState. PostSubcomponentsInit checks the clamp type, seeds the cache
 * from the process image, applies default states, and, when the AMS/ADS watchdog is in use, starts
 * a timer. OnWriting merges masked bits into the cache, applies polarity and writes one byte to
 * the buslink. Each write pushes the timer back, so Refresh only rewrites the cached state after a
 * quiet interval. _accessLock serialises writes with timer changes and disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Log;
using CALREFEN.Common.Utility;
using CALREFEN.Common.Validation;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Beckhoff
{
  [ComposableType(ComposableKind.DigitalOutput,
    "BeckhoffKl2408DigOut", "BeckhoffKl2xxxDigOut")]
  public class BeckhoffKl2xx8DigOut : DigitalOutputChannelBase, IBeckhoffClamp
  {
    #region Private fields

    /// <summary>
    /// Address of this clamp's output coils, built once in PostSubcomponentsInit and reused by
    /// every write.
    /// </summary>
    private BuslinkObjectAttributes _buslinkObject;
    /// <summary>
    /// Logical state with polarity already removed; inversion is applied only on the way to and
    /// from the hardware.
    /// </summary>
    private bool[] _bitState;

    /// <summary>
    /// Shared by OnWriting and PreSubcomponentsDeInit, so a timer Change cannot run against a timer
    /// being disposed.
    /// </summary>
    private object _accessLock = new object();

    private Timer _timer;
    /// <summary>
    /// Set while Refresh is running; a tick that finds it already set returns without writing.
    /// </summary>
    private bool _inRefresh;
    #endregion

    /// <summary>
    /// Default constructor
    /// </summary>
    public BeckhoffKl2xx8DigOut()
    {
    }

    /// <summary>
    /// Half the buslink's AMS/ADS watchdog, e.g. 10000 gives 5000 ms, so the outputs are rewritten
    /// well before the watchdog expires; 0 if the buslink is not an IBeckhoffBuslink.
    /// </summary>
    private int TimerDueTime =>
      ((Buslink as IBeckhoffBuslink)?.WatchdogAmsAds ?? 0) / 2;

    private int TimerPeriod => TimerDueTime;

    public override string GenericRootName => "KL2xxx";

    #region IBeckhoffIO Interface 

    /// <summary>
    /// The composable link allows at most one coupler, so the first entry is the buslink; null when
    /// none is linked.
    /// </summary>
    public IBuslink Buslink => BusCouplers.FirstOrDefault();

    public BeckhoffClampConfig BeckhoffClampConfig =>
      new BeckhoffClampConfig(BusChannelType.Coil, Clamp, 1, 0, 1, BusDirection.Output);
    #endregion

    /// <summary>
    /// Holds Clamp specification from configuration
    /// </summary>
    [Property("Clamp", "Beckhoff_Clamp", "Hardware Reference", "Beckhoff_Clamp_Description", 1u, 1u, 64u)]
    public uint Clamp { get; set; }

    /// <summary>
    /// Buscouplers of this device
    /// </summary>
    [ComposableLink(ComposableKind.BusLink, new[]
    {
      "BeckhoffBuslinkInterface",
      "BeckhoffEtherCATInterface",
      "BeckhoffAmsLink",
      "BeckhoffBk9000Type"
    }, 0, 1, 1)]
    public IComposableCollection<IBuslink> BusCouplers { get; set; }


    #region BeckhoffDigitalInOuts Multiple Channels are passed by -this at DigitalIOService
    [Property("bitarraylength", "No. Of Bits", "Hardware Reference", "Number of bits exposed", 8u, IsReadonly = true,
      IsPersisted = false, AvailableValues = new object[] {1u, 2u, 4u, 8u}, EditorType = EditorType.ComboBox)]
    public uint BitArrayLength { get; set; }
    #endregion

    /// <summary>
    /// Polarity of digital output channel
    /// </summary>
    [Property("Polarity", "DigitalInOutPolarity", "Hardware Reference", "DigitalInOutPolarity_Description",
      DigitalInOutPolarity.Normal)]
    public DigitalInOutPolarity Polarity { get; set; }


    #region Private methods

    /// <summary>
    /// Post initialization method
    /// </summary>
    /// <returns></returns>
    public override bool PostSubcomponentsInit()
    {
      // Allocated before anything else, so the cache has the configured length even if the process
      // image read below returns nothing.
      _bitState = new bool[BitArrayLength];
      var results = base.PostSubcomponentsInit();

      // ANDed into the base result, so either a failed base init or a failed clamp query makes the
      // channel uninitialised and throws below.
      results &= Buslink.GetClampType((ushort)Clamp, out var busChannelType, out var direction);

      if (results)
      {
        // unknown values are allowed
        if (direction != BusDirection.Unknown && busChannelType != BusChannelType.None)
        {
          // A clamp that reports a type must be an output coil; Unknown or None is accepted
          // without a check.
          if (direction != BusDirection.Output || busChannelType != BusChannelType.Coil)
            throw new ComposableException(UniqueID, "Type of clamp does not match", Name);
        }
      }

      IsInitialized = results;

      if (!results)
      {
        throw new NotInitializedException(UniqueID,
          ("Error accessing digital output channel").Localize(), Name);
      }

      _buslinkObject = new BeckhoffBuslinkObjectAttributes
      {
        ClampNumber = Clamp,
        Direction = BusDirection.Output,
        ObjectType = BusChannelType.Coil,
        PortNumber = 1,
      };

      var data = Buslink.ReadProcessData(_buslinkObject);

      if (data != null && data.Length > 0)
      {
        // The process image byte is unpacked into BitArrayLength bits and inverted back to logical
        // state for non-normal polarity, so the cache matches what the hardware currently drives.
        _bitState = DigitalArgument.ConvertUIntToBoolArray(data[0], (int)BitArrayLength);
        if (Polarity != DigitalInOutPolarity.Normal)
          _bitState = _bitState.Select(b => !b).ToArray();
      }
      else
      {
        // don't support tri-state
        DisableThreeState();
      }

      // Make sure that the "Force Off" outputs are set
      // force off: outputs can be turned on or off, but must be turned off immediately after power up
      SetDigitalOutputChannelsDefaultStates();

      // Any timer from an earlier init is dropped first, so re-initialising never leaves two
      // timers rewriting the outputs.
      _timer?.Dispose();
      _timer = null;
      _inRefresh = false;

      if (Buslink as IBeckhoffBuslink is IBeckhoffBuslink link &&
          link.UseWatchdogAmsAds)
      {
        _timer = new Timer(Refresh, this, TimerDueTime, TimerPeriod);
      }

      // Every failure path above throws, so reaching this line always means success.
      return true;
    }

    public override void PreSubcomponentsDeInit()
    {
      base.PreSubcomponentsDeInit();

      lock (_accessLock)
      {
        _timer?.Dispose();
        _timer = null;
      }
    }

    #endregion


    /// <summary>
    /// Channel width is taken from the configured bit count, for example 8 for a KL2408.
    /// </summary>
    public override int Length => (int)BitArrayLength;

    #region Hardware specific implementation


    /// <summary>
    /// Handles the On Reading event.
    /// </summary>
    /// <returns></returns>
    protected override DigitalChannelData OnReading()
    {
      // Returns the cached logical state; no hardware read happens here.
      return new DigitalChannelData(UniqueID, Name, CalrefenDateTime.Now, new DigitalArgument(_bitState));
    }

    /// <summary>
    /// Writes the masked state to hardware and updates current state
    /// </summary>
    /// <param name="data">state data to be copied to _bitState</param>
    protected override void OnWriting(DigitalArgument data)
    {
      lock (_accessLock)
      {
        // Mask and value must be equally long and match the channel width, or nothing is written
        // and the cache stays unchanged.
        if (data.Value.Length != data.Mask.Length)
        {
          throw new DataServiceException(UniqueID, "Wrong mask length for writing digital output", Name, null);
        }

        if (data.Value.Length != _bitState.Length)
        {
          throw new DataServiceException(UniqueID, "Wrong data length for writing digital output", Name, null);
        }

        var newBitState = new bool[_bitState.Length];

        // Masked bits take the new value and unmasked bits keep the cached one. Example: cache
        // 0010, mask 1100, value 1001 gives 1010.
        for (var i = 0; i < _bitState.Length; i++)
        {
          if (data.Mask[i])
          {
            newBitState[i] = data.Value[i];
          }
          else
          {
            newBitState[i] = _bitState[i];
          }
        }

        var inverted = new bool[_bitState.Length];
        for (var i = 0; i < _bitState.Length; i++)
        {
          inverted[i] = Polarity == DigitalInOutPolarity.Normal ? newBitState[i] : !newBitState[i];
        }

        // Bits are packed into one byte, which holds all of them because the channel has at most
        // 8.
        var toWrite = new[]
          {(byte) DigitalArgument.ConvertBoolArrayToUInt(inverted)};

        Buslink.WriteProcessData(_buslinkObject, toWrite);

        // The cache is updated only after WriteProcessData returns, so a throwing write leaves the
        // old state cached.
        _bitState = newBitState;

        // Restarting the countdown after each write means periodic refreshes happen only when no
        // write occurred for a full due time.
        _timer?.Change(TimerDueTime, TimerPeriod);
      }
    }
    
    private void Refresh(object state)
    {
      // allow Refresh to go in one thread at a time
      var allowed = _inRefresh;
      _inRefresh = true;
      if (allowed) return;
      try
      {
        // Rewrites the whole cached state so the hardware keeps receiving output data while the
        // application is idle.
        Write(new DigitalArgument(_bitState));
      }
      finally
      {
        _inRefresh = false;
      }
    }


    #endregion

    protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
    {
      return base.UpdateComposableProperties(properties);
    }

    /// <summary>
    /// Advertises and checks internal.
    /// </summary>
    /// <param name="composable">The composable.</param>
    /// <exception cref="DuplicateObjectException"></exception>
    protected override void AdvertiseAndCheckInternal(IComposable composable)
    {
      if (!(composable is IBeckhoffClamp clamp))
        return;

      /***************Test that this composable not same clamp or existing any duplicate**********************/
      if (ReferenceEquals(Buslink, clamp.Buslink) &&
          Clamp == clamp.Clamp &&
          IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
      {
        // A duplicate needs the same buslink instance, the same clamp number and both parent
        // devices enabled; other composables are ignored.
        throw new DuplicateObjectException(UniqueID, composable.UniqueID, "Same clamp number", Name, composable.Name);
      }
    }
  }
}
