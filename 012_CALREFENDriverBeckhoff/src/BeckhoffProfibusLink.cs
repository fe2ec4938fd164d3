using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Babel.Extensions;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Log;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Interfaces;

namespace CALREFEN.Driver.Beckhoff
{
  /// <summary>
  /// Connects to PROFIBUS of a CX embedded PC.
  /// </summary>
  [ComposableType(
    ComposableKind.BusLink,
    "BeckhoffBuslinkInterface",
    "Beckhoff CX embedded pc PROFIBUS link")]
  public class BeckhoffProfibusLink : BeckhoffBuslinkBase
  {
    /// <summary>
    /// Null until a status has been read; it is reset on disconnect so the first status after
    /// reconnecting always raises the event.
    /// </summary>
    private int? _profibusStatus = null;

    private TwinCAT.TypeSystem.ISymbol _adsStatusSymbol;

    #region This kind of buslink settings

    /// <summary>
    /// Channel = ProfiBus
    /// </summary>
    protected override BusChannelType BusChannelType => BusChannelType.ProfiBus;
    
    /// <summary>
    /// WatchdogBus is enabled/disabled
    /// </summary>
    [Property("UseWatchdogProfibus", "BeckhoffBuslink_UseWatchdogBus", "BeckhoffBuslink_Communication",
      "BeckhoffBuslink_UseWatchdogBus_Description", false, SortOrder = 105U, MayAffectOtherProperties = true)]
    public override bool UseWatchdogBus { get; set; }

    /// <summary>
    /// WatchdogBus value (10 seconds)
    /// </summary>
    [Property("WatchdogProfibus", "BeckhoffBuslink_WatchdogBus", "BeckhoffBuslink_Communication",
      "BeckhoffBuslink_WatchdogBus_Description", (ushort)10000, (ushort)1000, (ushort)50000, SortOrder = 110U)]
    public override ushort WatchdogBus { get; set; }


    #endregion

    #region ComposableBase
    /// <inheritdoc />
    public override string GenericRootName => ("Beckhoff CX embedded pc PROFIBUS link").Localize();
    #endregion


    /// <summary>
    /// Disconnect
    /// </summary>
    protected override void Disconnect()
    {
      _profibusStatus = null;
      base.Disconnect();
    }

    #region Status Data

    /// <summary>
    /// Statuses that raise a user-visible error; any other defined status stays silent.
    /// </summary>
    private readonly List<BeckhoffProfiBusStatus> _errorStatusCodes = new List<BeckhoffProfiBusStatus>
    {
      BeckhoffProfiBusStatus.BusOff,
      BeckhoffProfiBusStatus.ReviveTimeOut,
      BeckhoffProfiBusStatus.MaxTelRepExceeded,
      BeckhoffProfiBusStatus.BaudrateOutOfRange,
      BeckhoffProfiBusStatus.BaudrateAutomaticErr,
      BeckhoffProfiBusStatus.NoImageOfThePLCCreatedYet,
      BeckhoffProfiBusStatus.NoPLCPresent,
      BeckhoffProfiBusStatus.PLCInBankedMode,
      BeckhoffProfiBusStatus.InitErrorInTheTCISOFTWAREDLL,
      BeckhoffProfiBusStatus.MaxNumberOfBoardsExceeded,
      BeckhoffProfiBusStatus.IRQAddressInvalid,
      BeckhoffProfiBusStatus.IOAddressInvalid,
      BeckhoffProfiBusStatus.AddressUsed,
      BeckhoffProfiBusStatus.DPMMemoryChecksumError,
      BeckhoffProfiBusStatus.OwnBuildCradle,
      BeckhoffProfiBusStatus.NDISLError
    };
    #endregion

    #region Buslink Busy/error

    /// <summary>
    /// Gets test result from ADS about link availability.  
    /// </summary>
    /// <param name="busStatus">The bus status.</param>
    /// <returns></returns>
    public override bool CheckBusIsAvailable(int busStatus)
    {
      // Only Running counts as available; every other status, including a known non-error one,
      // does not.
      return busStatus == (int)BeckhoffProfiBusStatus.Running;
    }

    /// <summary>
    /// Gets the status of the bus (a message).
    /// </summary>
    /// <returns></returns>
    public override LocalizableText GetBusErrorMessage(int busStatus)
    {
      return this.GetBusErrorMessage<BeckhoffProfiBusStatus>(busStatus);
    }

    /// <summary>
    /// Returns if provided status means that error message should be shown
    /// </summary>
    /// <param name="busStatus"></param>
    /// <returns></returns>
    public override bool ShouldShowErrorMessage(int busStatus)
    {
      // Values outside the enum are always reported, since their meaning is unknown.
      if (!Enum.IsDefined(typeof(BeckhoffProfiBusStatus), busStatus))
      {
        return true;
      }

      var status = (BeckhoffProfiBusStatus)busStatus;
      return _errorStatusCodes.Contains(status);
    }

    #endregion

    #region BuslinkWatchdog

    /// <summary>
    /// Reads the bus status and raises an Event if the status changes.
    /// </summary>
    protected override void ReadBusStatus(object unused)
    {
      // The symbol is looked up lazily and cached; if no name resolves, polling does nothing until
      // a later tick finds one.
      if (_adsStatusSymbol is null)
      {
        var symbolName = GetStatusSymbolName();
        if (symbolName is null)
          return;

        _adsStatusSymbol = FindSymbol(symbolName);
      }

      int? newStatus = null;
      if (!(_adsStatusSymbol is null))
      {
        var value = ReadSymbol(_adsStatusSymbol);

        // A failed read keeps the previous status, so a lost read does not raise a change event.
        newStatus = !(value is null) ? Convert.ToInt32(value[0]) : _profibusStatus;
      }

      // The event fires only on an actual change, never on an unchanged status.
      if (newStatus.HasValue && _profibusStatus != newStatus)
      {
        _profibusStatus = newStatus;
        OnBusStatusChanged(newStatus.Value);
      }
    }

    /// <summary>
    /// Gets the ADS symbol name of the bus status
    /// </summary>
    /// <returns></returns>
    string GetStatusSymbolName()
    {
      // Built from the channel description, the read direction and the state subkey.
      var name = $"{BusChannelType.ProfiBus.ToDescription()}.{BusDirection.Read}." +
                 $"{BuslinkBase.StateSubkey}";
      return GetSymbolName(name);
    }


    /// <summary>
    /// Updates watchdog visibility properties
    /// </summary>
    public override bool RefreshConfigurationProperties()
    {
      var p = this.ComposableProperties;

      // The watchdog time is shown only while the bus watchdog is enabled.
      ShowConfigurationProperty(p, "WatchdogProfibus", UseWatchdogBus);
      return true;
    }
    #endregion
  }
}
