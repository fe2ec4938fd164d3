/*
 * Connects to a TwinCAT ADS device and gives channels byte-level access to its process data
 * through PLC symbols. PostSubcomponentsInit starts a background STA thread that opens the ADS
 * client and then parks until Disconnect sets the stop event, at which point the thread
 * disconnects and disposes the client. After a successful connect, a symbol loader is created, and
 * FillAvailableChannels maps each channel-attribute key string to a symbol name in a dictionary.
 * Reads and writes look a symbol up through that dictionary and then use a short-lived variable
 * handle. _adsClientLock serialises client calls and a reader-writer lock guards the dictionary.
 * An optional timer runs the abstract ReadBusStatus every WatchdogBus milliseconds.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using TwinCAT.Ads;
using CALREFEN.Driver;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary> Description for composable BeckhoffBuslink</summary>
    public abstract class BeckhoffBuslinkBase : BuslinkBase, IBeckhoffBuslink
    {
        #region Constants / Members

        private TcAdsClient _adsClient;
        /// <summary>
        /// ADS port paired with the AMS Net Id in GetAmsAddress for the main client connection.
        /// </summary>
        private const int _portOfTask = 301;
        private TcAdsSymbolInfoLoader _adsSymbolLoader;
        /// <summary>
        /// Maps a channel attribute's ToString() key to the full PLC symbol name; it is rebuilt by
        /// FillAvailableChannels and set to null by Disconnect.
        /// </summary>
        private Dictionary<string, string> _dictSymbols;
        private Thread _thread;
        /// <summary>
        /// Signalled by the client thread once its connect attempt has finished, whether it
        /// succeeded or failed.
        /// </summary>
        private AutoResetEvent _startResetEvent;
        /// <summary>
        /// Signalled by Disconnect to let the client thread disconnect and dispose its client.
        /// </summary>
        private AutoResetEvent _stopResetEvent;
        /// <summary>
        /// Message of the last connect failure, passed into the NotInitializedException thrown by
        /// PostSubcomponentsInit.
        /// </summary>
        private string _errStart;

        /// <summary>
        /// Guards _dictSymbols: FillAvailableChannels and Disconnect take the write lock, and
        /// lookups take the read lock.
        /// </summary>
        private readonly ReaderWriterLockSlim _lockDictSymbols = new ReaderWriterLockSlim();
        /// <summary>
        /// Serialises every call on the ADS client, so a read or write cannot overlap the
        /// disconnect on the client thread.
        /// </summary>
        private readonly object _adsClientLock = new object();

        /// <summary>
        /// Watchdog timer; it is non-null only when UseWatchdogBus was set at initialisation.
        /// </summary>
        private System.Threading.Timer _timer;
        #endregion Constants / Members

        /// <summary>
        /// Bus status check, invoked by the watchdog timer and after every successful read or write
        /// while the timer exists.
        /// </summary>
        protected abstract void ReadBusStatus(object unused);

        #region Properties

        public virtual bool UseWatchdogBus { get; set; }

        public virtual UInt16 WatchdogBus { get; set; }

         #region IBeckhoffBuslink Members

        /// <summary>
        /// Gets or sets the IP address.
        /// </summary>
        /// <value>
        /// The IP address.
        /// </value>

        [PropertyAttribute("IPAddress", "Beckhoff_AmsNetId", "BeckhoffBk9000_Communication", "Beckhoff_AmsNetId_Description", "127.0.0.1.1.1", EditorType = EditorType.AmsNetId)]
        public string IPAddress { get; set; }

        /// <summary>
        /// Fixed at false; the AMS/ADS watchdog cannot be configured here.
        /// </summary>
        public bool UseWatchdogAmsAds
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Fixed at 0, matching the disabled AMS/ADS watchdog.
        /// </summary>
        public UInt16 WatchdogAmsAds
        {
            get
            {
                return 0;
            }
        }

        #endregion IBeckhoffBuslink Members

        #endregion Properties
        #region IComposable Members

        /// <summary>
        /// PreInit: The composable should be checked for invalid data an can clean up before initialization
        /// Can be used for preperation steps before main initilization or subcomposable initilization
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            // Stops any client thread and timer from an earlier initialisation before the base
            // pre-init runs.
            Disconnect();
            base.PreSubcomponentsInit();
        }

        /// <summary>
        /// Wait until client connected or a timeout occured
        /// </summary>
        private void StartStopClient()
        {
            // The shared fields are copied into locals, so a later PostSubcomponentsInit that
            // replaces them does not redirect this thread to new objects.
            AutoResetEvent connectEvent = _startResetEvent;
            AutoResetEvent stopEvent = _stopResetEvent;
            TcAdsClient client = _adsClient;
            try
            {
                AmsAddress address = GetAmsAddress();
                Logger.Trace(Name, String.Format("AdsClient '{0}' Connecting to '{1}'", Name, address));
                client.Connect(address);
            }
            catch (Exception e)
            {
                // The connect error is kept for PostSubcomponentsInit. Returning here ends the
                // thread without waiting for a stop.
                _errStart = e.Message;
                return;
            }
            finally
            {
                // Runs on success and on failure, so the waiting init call is released either way.
                connectEvent.Set();
            }

            try
            {
                Logger.Trace(Name, "AdsClient '" + Name + "' Connect done");
                // The thread blocks here for the whole lifetime of the connection.
                stopEvent.WaitOne();
                Logger.Trace(Name, "AdsClient '" + Name + "' Begin Disconnect");
                // Taken so that no handle-based read or write is mid-call while the client
                // disconnects.
                lock (_adsClientLock)
                {                    
                    client.Disconnect();
                }
            }
            catch (Exception)
            {
                //No Exception allowed
            }
            finally
            {
                try
                {
                    client.Dispose();
                }
                catch (Exception)
                {
                    //No Exception allowed
                }
            }
        }

        /// <summary>
        /// Description: Connect to TwinCAT System Service and creates Automation interface
        /// ParentConnect: Connect to TwinCAT System Service and creates Automation interface
        /// </summary>
        /// <returns>True if Successful</returns>
        public override bool PostSubcomponentsInit()
        {
            // A fresh client, both events and a new thread are made on each init. Any earlier
            // thread was already told to stop by PreSubcomponentsInit.
            _adsClient = new TcAdsClient();
            _startResetEvent = new AutoResetEvent(false);
            _stopResetEvent = new AutoResetEvent(false);
            _thread = new Thread(StartStopClient) { IsBackground = true, Name = "ADS Client '" + Name + "'" };
            _thread.SetApartmentState(ApartmentState.STA);
            _errStart = String.Empty;
            _thread.Start();
            // Waits at most 30 s. On timeout, IsConnected stays false and the else branch throws,
            // using whatever _errStart holds.
            _startResetEvent.WaitOne(30000);
            bool isConnected = _adsClient.IsConnected;
            if (isConnected == true)
            {
                try
                {
                    // Reading the ADS state first makes a responsive device a condition of
                    // success. Any failure in this block disconnects and rethrows as
                    // NotInitializedException.
                    _adsClient.ReadState();
                    _adsSymbolLoader = _adsClient.CreateSymbolInfoLoader();
                    GetAvailableChannels();
                    CheckRegisteredComposables(true);
                    CheckRegisteredComposables(false);
                }
                catch (Exception e)
                {
                    Disconnect();
                    throw new NotInitializedException(UniqueID, e.Message, Name);
                }
                if(UseWatchdogBus)
                {
                    // Due time 0 runs the first status check at once, then every WatchdogBus
                    // milliseconds, with this instance as the state argument.
                    _timer = new System.Threading.Timer(ReadBusStatus, this, 0, WatchdogBus);
                }
            }
            else
            {
                _adsSymbolLoader = null;
                throw new NotInitializedException(UniqueID, _errStart, Name);
            }
            // Only true can reach here, because the not-connected path throws.
            return isConnected;
        }

        /// <summary>
        /// Clean up
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            Disconnect();
            base.PreSubcomponentsDeInit();
        }

        /// <summary>
        /// Description: Disconnects the known tasks and releases any objects created
        /// </summary>
        public override void Dispose()
        {
            Disconnect();
            base.Dispose();
        }

        protected virtual void Disconnect()
        {
            // The event is null before the first init, so Disconnect is also safe to call from
            // PreSubcomponentsInit on a fresh object.
            if (_stopResetEvent != null)
                _stopResetEvent.Set();

            // Clearing the dictionary and the timer under the write lock keeps them from changing
            // during a concurrent symbol lookup.
            _lockDictSymbols.EnterWriteLock();
            try
            {
                _dictSymbols = null;
                _timer?.Dispose();
                _timer = null;
            }
            finally
            {
                _lockDictSymbols.ExitWriteLock();
            }
        }

        #endregion IComposable Members
        #region Buslink functionality

        protected override byte[] ReadProcessDataInternal(IBuslinkObjectAttributes buslinkObjectAttributes)
        {
            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID);
            }

            // A channel-typed access must come from a registered composable.
            if (buslinkObjectAttributes.ObjectType == BusChannelType && buslinkObjectAttributes.RegisteredComposable == null)
            {
                throw new ArgumentException("Unregistered access to buslink in " + Name);
            }

            // Resolves the attribute key to a symbol name through the dictionary, giving null when
            // the key was not produced by FillAvailableChannels.
            string symbolName = GetSymbolName(buslinkObjectAttributes);
            if (symbolName == null)
            {
                throw new ArgumentException(string.Format("Variable '{0}' not supported by hardware", buslinkObjectAttributes));
            }

            TcAdsSymbolInfo tcAdsSymbolInfo = _adsSymbolLoader?.FindSymbol(symbolName);
            if (tcAdsSymbolInfo == null)
            {
                throw new ArgumentException("Variable '" + symbolName + "' not supported by hardware");
            }

            byte[] data;
            lock (_adsClientLock)
            {
                // A handle is created per call and deleted in the finally block. Handle 0, or a
                // disconnected client, makes the method return null instead of throwing.
                int indexGroup = _adsClient.IsConnected ? _adsClient.CreateVariableHandle(tcAdsSymbolInfo.Name) : 0;
                if (indexGroup == 0)
                {
                    return null;
                }

                try
                {
                    // Reads exactly the symbol's ByteSize bytes as one raw array.
                    data = _adsClient.IsConnected ? (byte[])_adsClient.ReadAny(indexGroup, typeof(byte[]), new[] { tcAdsSymbolInfo.ByteSize }) : null;
                }
                finally
                {
                    _adsClient.DeleteVariableHandle(indexGroup);
                }
            }
            // After a successful transfer the status is checked at once, and the timer is pushed
            // back a full WatchdogBus period from now.
            if(_timer != null)
            {
                ReadBusStatus(this);
                _timer?.Change(WatchdogBus, WatchdogBus);
            }      
            return data;
        }

        protected override void WriteProcessDataInternal(IBuslinkObjectAttributes buslinkObjectAttributes, byte[] data, uint offset)
        {
            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID);
            }

            string symbolName = GetSymbolName(buslinkObjectAttributes);
            if (symbolName == null)
            {
                throw new ArgumentException(string.Format("Variable '{0}' not supported by hardware", buslinkObjectAttributes));
            }

            if (buslinkObjectAttributes.ObjectType == BusChannelType && buslinkObjectAttributes.RegisteredComposable == null)
            {
                throw new ArgumentException("Unregistered access to buslink in " + Name);
            }

            TcAdsSymbolInfo tcAdsSymbolInfo = _adsSymbolLoader?.FindSymbol(symbolName);
            if (tcAdsSymbolInfo == null)
            {
                throw new ArgumentException("Variable '" + symbolName + "' not supported by hardware");
            }

            lock (_adsClientLock)
            {
                int indexGroup = _adsClient.IsConnected ? _adsClient.CreateVariableHandle(tcAdsSymbolInfo.Name) : 0;
                if (indexGroup == 0)
                {
                    return;
                }

                try
                {
                    // When the caller's buffer is smaller than the symbol, the whole symbol is
                    // read, the buffer is overlaid at offset, and the merged array is written
                    // back. Example: symbol 4 bytes, data 1 byte, offset 2 changes byte 2 and
                    // keeps bytes 0, 1 and 3. Array.Copy throws if offset plus data length exceeds
                    // the symbol size.
                    if (tcAdsSymbolInfo.ByteSize != data.Length)
                    {
                        //Profibus input channels are bigger than mapped Beckhoff KL
                        //Profibus output channels are sometimes bigger than mapped Beckhoff KL
                        //So read current data and insert channel date at specified offset
                        byte[] oldData = (byte[]) _adsClient.ReadAny(indexGroup, typeof (byte[]), new[] {tcAdsSymbolInfo.ByteSize});
                        Array.Copy(data, 0, oldData, (int)offset, data.Length);
                        data = oldData;
                    }
                    if(_adsClient.IsConnected)
                        _adsClient.WriteAny(indexGroup, data);
                }
                finally
                {
                    _adsClient.DeleteVariableHandle(indexGroup);
                }
            }
            if (_timer != null)
            {
                ReadBusStatus(this);
                _timer?.Change(WatchdogBus, WatchdogBus);
            }
        }

        /// <summary>
        /// Reads a value of type T by index group and offset. result is left untouched and false is
        /// returned when the client is not connected.
        /// </summary>
        private bool ReadAny<T>(ref T result, long indexGroup = 0xF480, long indexOffset = 0)
        {
            lock (_adsClientLock)
            {
                bool isConnected = _adsClient.IsConnected;
                if(isConnected)
                    result = (T)_adsClient.ReadAny(indexGroup, indexOffset, typeof (T));
                return isConnected;
            }
        }

        /// <summary>
        /// Reads a whole symbol with a temporary handle, using the shared client unless another one
        /// is passed. It returns null when that client is not connected or no handle is obtained.
        /// </summary>
        protected byte[] ReadSymbol(TcAdsSymbolInfo symbol, TcAdsClient adsClient = null)
        {
            lock (_adsClientLock)
            {
                if (adsClient == null)
                {
                    adsClient = _adsClient;
                }
                byte[] result = null;
                int indexGroup = adsClient.IsConnected ? adsClient.CreateVariableHandle(symbol.Name) : 0;
                if (indexGroup != 0)
                {
                    try
                    {
                        if (adsClient.IsConnected)
                        {
                            result = (byte[])adsClient.ReadAny(indexGroup, typeof(byte[]), new[] { symbol.ByteSize });
                        }
                    }
                    finally
                    {
                        adsClient.DeleteVariableHandle(indexGroup);
                    }
                }
                return result;
            }
        }

        protected TcAdsSymbolInfo FindSymbol(string symbolName)
        {
            TcAdsSymbolInfo tcAdsSymbolInfo = _adsSymbolLoader?.FindSymbol(symbolName);
            return tcAdsSymbolInfo;
        }

        /// <summary>
        /// Looks up by an already-built key string. It returns null when the key is absent.
        /// </summary>
        protected string GetSymbolName(string key)
        {
            _lockDictSymbols.EnterReadLock();
            try
            {
                if (!_dictSymbols.ContainsKey(key))
                {
                    return null;
                }

                return _dictSymbols[key];
            }
            finally
            {
                _lockDictSymbols.ExitReadLock();
            }
        }

        /// <summary>
        /// Replaces the symbol loader with one from the given client before building the
        /// dictionary, so later FindSymbol calls also use that client's symbols.
        /// </summary>
        protected void FillAvailableChannels(List<IBuslinkObjectAttributes> listChannels, TcAdsClient adsClient)
        {
            _adsSymbolLoader = adsClient.CreateSymbolInfoLoader();
            FillAvailableChannels(listChannels);
        }

        /// <summary>
        /// Rebuilds the dictionary from every loaded symbol and appends one attribute object per
        /// accepted symbol to listChannels. A symbol is skipped when its name contains "[", when no
        /// channel type matches, when the name lacks ".Inputs." or ".Outputs.", or when a Modbus or
        /// TwinCat name ends in an unknown suffix.
        /// </summary>
        protected override void FillAvailableChannels(List<IBuslinkObjectAttributes> listChannels)
        {
            _lockDictSymbols.EnterWriteLock();
            try
            {
                _dictSymbols = new Dictionary<string, string>();
                foreach (TcAdsSymbolInfo tcAdsSymbolInfo in _adsSymbolLoader)
                {
                    string name = tcAdsSymbolInfo.Name;
                    if (!name.Contains("["))
                    {
                        BeckhoffBuslinkObjectAttributes newChannel = new BeckhoffBuslinkObjectAttributes();
                        newChannel.ByteSize = (uint)tcAdsSymbolInfo.ByteSize;
                        // The first enum value, in declaration order, whose description occurs in
                        // the name wins, so a name containing two descriptions takes the earlier
                        // one.
                        foreach (BusChannelType type in System.Enum.GetValues(typeof(BusChannelType)).OfType<BusChannelType>())
                        {
                            if (name.Contains(type.ToDescription()))
                            {
                                newChannel.ObjectType = type;
                                break;
                            }
                        }
                        if (newChannel.ObjectType == BusChannelType.None)
                        {
                            continue;
                        }
                        if (name.Contains(".Inputs."))
                        {
                            newChannel.Direction = BusDirection.In;
                        }
                        else if (name.Contains(".Outputs."))
                        {
                            newChannel.Direction = BusDirection.Out;
                        }
                        else
                        {
                            continue;
                        }
                        if (newChannel.ObjectType == BusChannelType.Modbus)
                        {
                            string pattern = "\\." + BusChannelType.Modbus.ToDescription();
                            // Suffix checks are case-insensitive. ".State" gives StateSubkey, and
                            // a name ending directly after the type description gets no subkey.
                            if (Regex.Match(name, pattern + "\\.State$", RegexOptions.IgnoreCase).Success)
                            {
                                newChannel.Subkey = StateSubkey;
                            }
                            else if (Regex.Match(name, pattern + "$", RegexOptions.IgnoreCase).Success)
                            {
                                // no subkey requested
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else if(newChannel.ObjectType == BusChannelType.TwinCat)
                        {
                            string pattern = "\\." + BusChannelType.TwinCat.ToDescription();
                            if (Regex.Match(name, pattern + "\\.State$", RegexOptions.IgnoreCase).Success)
                            {
                                newChannel.Subkey = StateSubkey;
                            }
                            else if (Regex.Match(name, pattern + "\\.ConnState$", RegexOptions.IgnoreCase).Success)
                            {
                                newChannel.Subkey = ConnStateSubkey;
                            }
                            else if (Regex.Match(name, pattern + "\\.ECatState$", RegexOptions.IgnoreCase).Success)
                            {
                                newChannel.Subkey = ECatStateSubkey;
                            }
                            else if (Regex.Match(name, pattern + "\\.AdsAddress$", RegexOptions.IgnoreCase).Success)
                            {
                                newChannel.Subkey = AdsAddressSubkey;
                            }
                            else if (Regex.Match(name, pattern + "$", RegexOptions.IgnoreCase).Success)
                            {
                                // no subkey requested
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // For other types, the first "Clamp_<digits>" and "Port_<digits>"
                            // fragments give the numbers; for example, "...Clamp_12...Port_3"
                            // yields clamp 12 and port 3. uint.Parse throws on digit runs too
                            // large for a uint.
                            Match matchClamp = Regex.Match(name, @"Clamp_\d+", RegexOptions.IgnoreCase);
                            if (matchClamp.Success)
                            {
                                string[] match = matchClamp.ToString().Split('_');
                                newChannel.ClampNumber = uint.Parse(match[1]);
                            }
                            Match matchPort = Regex.Match(name, @"Port_\d+", RegexOptions.IgnoreCase);
                            if (matchPort.Success)
                            {
                                string[] match = matchPort.ToString().Split('_');
                                newChannel.PortNumber = uint.Parse(match[1]);
                            }
                            Match matchCtrl = Regex.Match(name, @"\.Ctrl$", RegexOptions.IgnoreCase);
                            if (matchCtrl.Success)
                            {
                                newChannel.Subkey = "Ctrl";
                            }
                        }
                        // The key comes from the attribute's ToString(). Two symbols that produce
                        // the same key abort the whole fill with an exception, and the write lock
                        // is still released in finally.
                        string key = newChannel.ToString();
                        if (_dictSymbols.ContainsKey(key))
                        {
                            throw new ArgumentException("Ambiguous symbols '" + name + "' and '" + _dictSymbols[key] + "'");
                        }
                        _dictSymbols.Add(key, name);
                        listChannels.Add(newChannel);
                    }
                }
            }
            finally
            {
                _lockDictSymbols.ExitWriteLock();
            }
        }

        private string GetSymbolName(IBuslinkObjectAttributes buslinkObjectAttributes)
        {
            string s = buslinkObjectAttributes.ToString();
            _lockDictSymbols.EnterReadLock();
            try
            {
                if (!_dictSymbols.ContainsKey(s))
                {
                    return null;
                }

                return _dictSymbols[s];
            }
            finally
            {
                _lockDictSymbols.ExitReadLock();
            }
        }

        /// <summary>
        /// Fetches a named object from the Beckhoff resource manager. A missing resource, a wrong
        /// type or any lookup exception yields null.
        /// </summary>
        protected static T GetConfigFileAsString<T>(string sResourceName) where T : class
        {
            T result;
            try
            {
                result = (T)Beckhoff.ResourceManager.GetObject(sResourceName);
            }
            catch
            {
                result = default(T);
            }
            return result;
        }

        public AmsNetId GetAmsNetId()
        {
            AmsNetId localAmsNetId;
            if (!AmsNetId.TryParse(IPAddress, out localAmsNetId))
            {
                IPAddress += ".1.1";
            }
            if (!AmsNetId.TryParse(IPAddress, out localAmsNetId))
            {
                throw new ComposableException(UniqueID, "Invalid AmsNetId".Localize(), Name);
            }
            return localAmsNetId;
        }

        public AmsAddress GetAmsAddress()
        {
            return new AmsAddress(GetAmsNetId(), _portOfTask);
        }

        /// <summary>
        /// Uses a separate temporary client on port 10000 to put the device into the Reset ADS
        /// state. Every error is swallowed.
        /// </summary>
        protected void ResetTwincat()
        {
            TcAdsClient client = new TcAdsClient();
            AmsNetId remoteNetID = GetAmsNetId();
            try
            {
                client.Connect(remoteNetID, 10000);
                StateInfo state = client.ReadState();
                state.AdsState = AdsState.Reset;
                client.WriteControl(state);
            }
            catch (Exception)
            {
                //No Exception allowed
            }
            finally
            {
                try
                {
                    client.Disconnect();
                }
                catch (Exception)
                {
                    //No Exception allowed
                }
            }
        }

        /// <summary>
        /// Status 0 means no message and returns null. A value defined in enum T gives the key
        /// "ReceivedBusStatus_" plus the member name, and any other value gives an "Unknown bus
        /// status" text carrying the number.
        /// </summary>
        protected LocalizableText GetBusErrorMessage<T>(int busStatus)
        {
            if (busStatus == 0)
                return null;
            if (Enum.IsDefined(typeof(T), busStatus))
                return new LocalizableText($"ReceivedBusStatus_{(T)Enum.ToObject(typeof(T), busStatus)}");
            else
                return new LocalizableText("Unknown bus status {0} received!", busStatus);
        }

        /// <summary>
        /// Rejects a second Beckhoff buslink with the same IPAddress when both have their parent
        /// devices enabled. Other composable kinds are ignored.
        /// </summary>
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            IBeckhoffBuslink beckhoffBuslink = composable as IBeckhoffBuslink;
            if (beckhoffBuslink == null)
                return;
            if (
                IPAddress == beckhoffBuslink.IPAddress &&
                IsParentDeviceEnabled() &&
                composable.IsParentDeviceEnabled())
                throw new DuplicateObjectException(UniqueID, composable.UniqueID, "Same AMS Net Id".Localize(), Name, composable.Name);
        }

        #endregion Buslink functionality
    }
}
