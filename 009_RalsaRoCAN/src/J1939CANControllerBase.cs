/*
 * Runs a J1939 node on top of CANConnectionBase: it configures the CAN hardware, claims a source
 * address, goes quiet on DM13 requests and passes the remaining traffic to subclasses. Incoming
 * frames enter through OnMessageReceived(byte[]), which decodes them with MessageFactory and
 * handles DM13 and address claim messages itself; every other message goes to the abstract
 * OnMessageReceived(ICANMessage). OnInit must run first because it creates MessageFactory, sends
 * the claim request and starts the 300 ms claim window, after which OnAddressClaimedDelayElapsed
 * decides the claim. Outgoing frames pass through SendMessage, gated by the shared _stopBroadcast
 * and _addressClaimed flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaRo.CAN.Data;
using RalsaRo.CAN.Messages;
using RalsaRo.CAN.Messages.Constants;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;

namespace RalsaRo.CAN
{
    public abstract class J1939CANControllerBase : CANConnectionBase
    {
        /// <summary>
        /// Length in milliseconds of the window after the claim request in which other nodes'
        /// address claim responses are collected before this node decides its claim.
        /// </summary>
        private const int AddressClaimedTimerDelay = 300;
        /// <summary>
        /// Period in milliseconds of the quiet-state timer that ends a stop requested by DM13; a
        /// held stop survives one extra elapse.
        /// </summary>
        private const int QuietStateTimerDelay = 6000;

        /// <summary>
        /// Nodes seen answering address claims, one entry per distinct Name; the claim decision
        /// checks their source addresses.
        /// </summary>
        private readonly List<CANBusMember>                    _busMembers;
        private readonly IntervalActionHelper                  _addressClaimDelayHelper;
        private readonly IntervalActionHelper                  _quietStateTimer;
        private readonly J1939CANControllerConfiguration _configuration;

        /// <summary>
        /// _addressClaimed gates most sends, _stopBroadcast silences every send, and
        /// _holdStopBroadcast lets a stop outlast one more quiet-state elapse.
        /// </summary>
        private bool _addressClaimed;
        private bool _stopBroadcast;
        private bool _holdStopBroadcast;

        protected MessageFactory MessageFactory { get; private set; }

        protected J1939CANControllerBase(IHardwareAccess hardwareAccess, ICanConnection canConnection, J1939CANControllerConfiguration configuration)
            : base(hardwareAccess, canConnection)
        {
            _configuration = configuration;

            _busMembers = new List<CANBusMember>();

            _addressClaimDelayHelper =
                new IntervalActionHelper(TimeSpan.FromMilliseconds(AddressClaimedTimerDelay),
                () => OnAddressClaimedDelayElapsed(), false);

            _quietStateTimer =
                new IntervalActionHelper(TimeSpan.FromMilliseconds(QuietStateTimerDelay),
                () => OnQuietStateTimerElapsed(), false);
        }

        protected override void OnMessageReceived(byte[] messageData)
        {
            // Frames under 6 bytes lack the full header that MessageFactory.CreateMessage
            // requires, and it throws on them, so they are dropped here.
            if (messageData == null || messageData.Length < 6)
            {
                return;
            }

            var message = MessageFactory.CreateMessage(messageData);
            Logger.Debug("J1939", $"CAN message received: {message}", false);

            if (message is DM13RequestCANMessage request)
            {
                // The lower numeric value of the two network fields decides, so both networks are
                // treated as one request.
                var broadcast = request.J1939Net1 < request.J1939Net2 ? request.J1939Net1 : request.J1939Net2;

                if (broadcast == StartStopBroadcast.StopBroadcast)
                {
                    _stopBroadcast       = true;
                    _holdStopBroadcast   = true;
                    _quietStateTimer.IsEnabled = true;
                }

                if (broadcast == StartStopBroadcast.StartBroadcast)
                {
                    _stopBroadcast = false;
                    _holdStopBroadcast = false;
                    _quietStateTimer.IsEnabled = false;
                }

                // Assigned after both branches, so the hold flag always comes from SignalState and
                // overrides what either branch wrote; a start request with a hold signal state
                // still leaves the hold set.
                _holdStopBroadcast = 
                    request.SignalState == HoldSignalState.HoldAllDevices || 
                    request.SignalState == HoldSignalState.DevicesWithModifiedBroadcastState;

            }
            else if (message is AddressClaimResponseCANMessage addressClaimResponse)
            {
                // Duplicates are detected by Name only, so a known node that reappears with
                // another source address keeps its first recorded address.
                if (_busMembers.All(x => x.Name != addressClaimResponse.Name))
                {
                    _busMembers.Add(new CANBusMember(addressClaimResponse.Source, addressClaimResponse.Name));
                }
            }
            else if (message is AddressClaimRequestCANMessage addressClaimRequest)
            {
                // Requests are answered only once this node holds an address, and only when their
                // first four data bytes match the configured request data.
                if (!_addressClaimed)
                {
                    return;
                }

                if (!addressClaimRequest.IsValid)
                {
                    return;
                }

                // The reply goes through the normal send gate, so it is still suppressed while a
                // DM13 stop is active.
                SendMessage(MessageFactory.CreateAddressClaimResponseMessage((byte[])_configuration.Name), true);
            }
            else
            {
                this.OnMessageReceived(message);
            }
        }

        /// <summary>
        /// Every outgoing frame is dropped while a DM13 stop is active; with considerAddressClaim
        /// true, the default, it is also dropped until the claim succeeds. The claim request in
        /// OnInit and the node's own response in OnAddressClaimedDelayElapsed pass false so they
        /// can go out before that.
        /// </summary>
        protected void SendMessage(ICANMessage message, bool considerAddressClaim = true)
        {
            if (this._stopBroadcast)
            {
                return;
            }

            if (considerAddressClaim && !_addressClaimed)
            {
                return;
            }

            // Serializing calls UpdateData first, so each message writes its fields into Data
            // here.
            var messageData = MessageFactory.CreateMessage(message);
            Logger.Debug("J1939", $"CAN message sent: {message}", false);
            SendCANMessage(messageData);
        }

        protected override bool OnInit()
        {
            // Created before base.OnInit; SendMessage and OnMessageReceived both dereference
            // MessageFactory, so it must exist before any frame is handled.
            MessageFactory = new MessageFactory(_configuration.MessageFactoryConfiguration);

            if (!base.OnInit())
            {
                return false;
            }

            CanConnection.SetCANBaudrate(_configuration.Baudrate);
            CanConnection.SetCANModeRegister((byte)_configuration.ModeRegister);
            CanConnection.SetCANErrorWarningLimitRegister((byte)_configuration.ErrorWarningLimitRegister);
            CanConnection.SetCANSleepClearRegister((byte)_configuration.SleepClearRegister);
            CanConnection.SetCANWakeUpFlagsRegister((byte)_configuration.WakeUpFlagsRegister);
            CanConnection.SetCANIdentifier((byte[])_configuration.Identifier);
            CanConnection.SetCANAcceptanceFilterMode((byte)_configuration.AcceptanceFilterMode);

            // Each configured acceptance filter is written in order, all before InitCAN.
            foreach (var acceptanceFilter in _configuration.AcceptanceFilters)
            {
                var filterData = (byte[])acceptanceFilter;
                CanConnection.SetCANAcceptanceFilter(filterData);
            }

            CanConnection.InitCAN();

            // Sent with considerAddressClaim false because no address is held yet; the 300 ms
            // window then starts and collects responses into _busMembers.
            SendMessage(MessageFactory.CreateAddressClaimRequestMessage(), false);

            _addressClaimDelayHelper.IsEnabled = true;
            return true;
        }

        protected override void OnDeinit()
        {
            // Both timers stop before DeInitCAN, so no claim decision or quiet-state change runs
            // during teardown.
            _quietStateTimer.IsEnabled    = false;
            _addressClaimDelayHelper.IsEnabled = false;
            CanConnection.DeInitCAN();

            base.OnDeinit();
        }

        private void OnAddressClaimedDelayElapsed()
        {
            // Disabling itself first makes the claim decision run once per OnInit.
            _addressClaimDelayHelper.IsEnabled = false;

            // If any collected member already uses the configured source address, the claim is
            // abandoned: _addressClaimed stays false, and every SendMessage call with the default
            // argument keeps dropping frames.
            if (_busMembers.Any(x => x.SourceAddress == (byte)_configuration.MessageFactoryConfiguration.DefaultMessageSourceAddress))
            {
                return;
            }

            // The node's own response goes out before _addressClaimed is set, so it has to bypass
            // the claim check.
            SendMessage(MessageFactory.CreateAddressClaimResponseMessage((byte[])_configuration.Name), false);

            _addressClaimed = true;
            OnAddressClaimed();
            Logger.Information("J1939", "CAN address claimed", false);
        }

        private void OnQuietStateTimerElapsed()
        {
            // No stop is active, for example after a start request, so the hold is cleared and the
            // timer disabled.
            if (!_stopBroadcast)
            {
                _holdStopBroadcast = false;
                _quietStateTimer.IsEnabled = false;
                return;
            }

            // A held stop only loses its hold on this elapse; the stop itself ends on a later
            // elapse unless another DM13 sets the hold again.
            if (_holdStopBroadcast)
            {
                _holdStopBroadcast = false;
                return;
            }

            // The timer stays enabled; its next elapse takes the first branch and disables it.
            _stopBroadcast = false;
        }

        /// <summary>
        /// Receives every decoded message except DM13 requests and address claim requests and
        /// responses, which are handled above.
        /// </summary>
        protected abstract void OnMessageReceived(ICANMessage message);
        protected abstract void OnAddressClaimed();
    }
}
