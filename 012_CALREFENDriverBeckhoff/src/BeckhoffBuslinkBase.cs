/*
 * Connects to a TwinCAT PLC runtime over ADS and maps its process-image symbols to buslink channel
 * attributes, so that channel objects can read and write raw bytes. PostSubcomponentsInit starts a
 * background thread that connects the ADS client and waits for it to report back. It then loads
 * the symbol table, and FillAvailableChannels fills a dictionary from attribute strings to symbol
 * instance paths. Reads and writes turn attributes into a symbol through that dictionary, open a
 * variable handle, transfer the bytes and free the handle, all under one lock that is shared with
 * disconnecting. PreSubcomponentsInit and PreSubcomponentsDeInit call Disconnect, which releases
 * the client thread and drops the dictionary and the watchdog timer.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using TwinCAT;
using TwinCAT.Ads;
using TwinCAT.Ads.TypeSystem;
using TwinCAT.TypeSystem;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    ///     Beckhoff buslink instance for TwinCat 30XX PCs extended industrial PCs (IPCs).
    /// </summary>
    public abstract class BeckhoffBuslinkBase : BuslinkBase, IBeckhoffBuslink
    {
        /// <summary>
        ///     ADS client
        /// </summary>

        private TcAdsClient _adsClient;

        /// <summary>
        ///     Port of ADS PLC-Runtime 1
        /// </summary>
        private const int _portOfTask = 301;

        /// <summary>
        ///     ADS symbol loader for dynamic variable adressing
        /// </summary>
        private ISymbolLoader _adsSymbolLoader;

        /// <summary>
        ///     Dictionary for CALREFEN object attributes vs symbols
        /// </summary>
        private Dictionary<string, string> _dictSymbols;
        /// <summary>
        /// Guards _dictSymbols. FillAvailableChannels and Disconnect replace it under the write
        /// lock, and lookups read it under the read lock. Disconnect also disposes the watchdog
        /// timer while holding it.
        /// </summary>
        private readonly ReaderWriterLockSlim _lockDictSymbols = new ReaderWriterLockSlim();
        /// <summary>
        /// Thread created by each PostSubcomponentsInit call; it runs StartStopClient for the
        /// lifetime of one connection.
        /// </summary>
        private Thread _thread;
        /// <summary>
        /// The client thread sets _startResetEvent once its connect attempt ends, whether it
        /// succeeded or not. Disconnect sets _stopResetEvent to make that thread disconnect and
        /// dispose its client.
        /// </summary>
        private AutoResetEvent _startResetEvent, _stopResetEvent;
        /// <summary>
        /// Message of the last connect failure. The client thread writes it before setting the
        /// start event, and PostSubcomponentsInit reports it.
        /// </summary>
        private string _errStart;
        /// <summary>
        /// Watchdog timer that calls ReadBusStatus every WatchdogBus milliseconds. It is null when
        /// the watchdog is off or after Disconnect.
        /// </summary>
        private System.Threading.Timer _timer;
        /// <summary>
        /// Serializes the handle-based ADS calls in this class and the client's Disconnect, so that
        /// reads, writes and the disconnect do not interleave on the client.
        /// </summary>
        private readonly object _adsClientLock = new object();

        /// <summary>
        /// Bus status check supplied by derived classes. The watchdog timer calls it, and it is
        /// also called directly after each read or write that obtained a variable handle while the
        /// timer exists.
        /// </summary>
        protected abstract void ReadBusStatus(object unused);

        public virtual bool UseWatchdogBus { get; set; }
        /// <summary>
        /// Watchdog period in milliseconds. It is used as the timer period and, after each access,
        /// as the timer's new due time.
        /// </summary>
        public virtual ushort WatchdogBus { get; set; }

        /// <summary>
        /// An ADS-level watchdog is not offered here: it is fixed to off, with period 0.
        /// </summary>
        public bool UseWatchdogAmsAds => false;
        public ushort WatchdogAmsAds => 0;

        [PropertyAttribute("IPAddress",
                            "Beckhoff_AmsNetId",
                            "BeckhoffBk9000_Communication",
                            "Beckhoff_AmsNetId_Description",
                            "127.0.0.1.1.1",
                            EditorType = Common.Constants.EditorType.TextBox)]
        public string IPAddress { get; set; }

        /// <summary>
        /// Ends any previous connection before base initialization, so the old client thread is
        /// released before PostSubcomponentsInit creates a new one.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            Disconnect();
            base.PreSubcomponentsInit();
        }

        /// <summary>
        /// Body of the client thread. It connects, signals the initializer, blocks until Disconnect
        /// signals, and then disconnects and disposes the client on this same thread.
        /// </summary>
        private void StartStopClient()
        {
            // Copies the fields into locals because a later PostSubcomponentsInit replaces them;
            // this thread must then still signal and dispose only its own objects.
            var ready = _startResetEvent;
            var done = _stopResetEvent;
            var adsClient = _adsClient;
            try
            {
                var address = GetAmsAddress();
                Logger.Trace(Name,$"AdsClient '{Name}' Connecting to '{address}'");
                adsClient.Connect(address);
            }
            catch (Exception e)
            {
                // The error text is stored before the finally block sets the start event, so the
                // waiting initializer can read it when it wakes.
                _errStart = e.Message;
                return;
            }
            finally
            {
                // Set on success and on failure alike, so PostSubcomponentsInit wakes without
                // waiting out its 30-second timeout.
                ready.Set();
            }

            try
            {
                Logger.Trace(Name,$"AdsClient '{Name}' Connect done");
                // Blocks the thread for the whole lifetime of the connection, until Disconnect
                // sets the stop event.
                done.WaitOne();
                Logger.Trace(Name,$"AdsClient '{Name}' Begin Disconnect");
                // Taking the lock lets a read or write already in progress finish before the
                // client disconnects.
                lock (_adsClientLock)
                {
                    adsClient.Disconnect();
                }

            }
            catch (Exception)
            {
                /* ignored */
            }
            finally
            {
                try
                {
                    // Disposal runs even if Disconnect threw. Its errors are swallowed because
                    // nothing waits on this thread's outcome.
                    adsClient.Dispose();
                }
                catch (Exception)
                {
                    /* ignored */
                }
            }

        }

        public override bool PostSubcomponentsInit()
        {
            // Each initialization creates a new client, new events and a new thread. The previous
            // ones were released through Disconnect in PreSubcomponentsInit.
            _adsClient = new TcAdsClient();
            _startResetEvent = new AutoResetEvent(false);
            _stopResetEvent = new AutoResetEvent(false);
            _thread = new Thread(StartStopClient) { IsBackground = true };
            _thread.Name = "ADS Client '" + Name + "'";
            _thread.SetApartmentState(ApartmentState.STA);
            _errStart = string.Empty;
            _thread.Start();
            // Waits at most 30 seconds. If the thread has not signalled by then, the IsConnected
            // check below decides the outcome, and _errStart may still be empty.
            _startResetEvent.WaitOne(30000);

            var isInitialized = _adsClient.IsConnected;
            if (isInitialized)
            {
                try
                {
                    // Reads the PLC state as a first round trip. Any exception here or in the next
                    // steps disconnects and is rethrown as NotInitializedException carrying the
                    // original message.
                    _adsClient.ReadState();
                    // Set before the calls that follow, because FindSymbol and
                    // FillAvailableChannels in this class read this loader.
                    _adsSymbolLoader = CreateSymbolLoader(_adsClient);
                    GetAvailableChannels();
                    CheckRegisteredComposables(true);
                    CheckRegisteredComposables(false);
                }
                catch (Exception e)
                {
                    Disconnect();
                    throw new NotInitializedException(UniqueID, e.Message, Name);
                }

                if (UseWatchdogBus)
                {
                    // A due time of 0 runs the first bus status check immediately; later checks
                    // follow every WatchdogBus milliseconds. Passing this buslink makes it the
                    // callback's state argument.
                    _timer = new System.Threading.Timer(ReadBusStatus, this, 0, WatchdogBus);
                }
            }
            else
            {
                // Cleared so that FindSymbol returns null while there is no connection.
                _adsSymbolLoader = null;
                throw new NotInitializedException(UniqueID, _errStart, Name);
            }

            return isInitialized;
        }

        /// <summary>
        /// Flat mode lists the symbols as one sequence with full instance paths, which FindSymbol
        /// and FillAvailableChannels match against.
        /// </summary>
        private static ISymbolLoader CreateSymbolLoader(TcAdsClient adsClient)
        {
            var settings = SymbolLoaderSettings.Default;
            settings.SymbolsLoadMode = SymbolsLoadMode.Flat;
            return SymbolLoaderFactory.Create(adsClient, settings);
        }

        public override void PreSubcomponentsDeInit()
        {
            Disconnect();
            base.PreSubcomponentsDeInit();
        }

        /// <summary>
        /// Can run repeatedly and before any connection, because a null event or timer is skipped.
        /// Setting the stop event releases the client thread, which then disconnects under
        /// _adsClientLock.
        /// </summary>
        protected virtual void Disconnect()
        {
            _stopResetEvent?.Set();

            _lockDictSymbols.EnterWriteLock();
            try
            {
                // With the map dropped, attribute lookups fail until the channel map is filled
                // again.
                _dictSymbols = null;
                _timer?.Dispose();
                _timer = null;
            }
            finally
            {
                _lockDictSymbols.ExitWriteLock();
            }
        }

        /// <summary>
        /// Resolves the attributes to a symbol path through the map, then reads the symbol's full
        /// ByteSize through a temporary variable handle. Returns null when the client is
        /// disconnected or no handle is obtained. Throws ArgumentException for an unregistered
        /// access or for attributes with no matching symbol.
        /// </summary>
        protected override byte[] ReadProcessDataInternal(IBuslinkObjectAttributes buslinkObjectAttributes)
        {
            if (IsInitialized == false)
            {
                throw new NotInitializedException(UniqueID);
            }

            // Attributes whose ObjectType equals BusChannelType are accepted only when a
            // registered composable is attached.
            if (buslinkObjectAttributes.ObjectType == BusChannelType && buslinkObjectAttributes.RegisteredComposable == null)
            {
                throw new ArgumentException("Unregistered access to buslink in " + Name);
            }

            var name = GetSymbolName(buslinkObjectAttributes);
            if (name == null)
            {
                throw new ArgumentException($"Variable '{buslinkObjectAttributes}' not supported by hardware");
            }

            var symbol = FindSymbol(name);
            if (symbol == null)
            {
                throw new ArgumentException("Variable '" + name + "' not supported by hardware");
            }

            byte[] result;
            lock (_adsClientLock)
            {
                // Handle 0 serves as the no-handle value, so a disconnected client makes this
                // method return null rather than throw.
                var handleSymbol = _adsClient.IsConnected ? _adsClient.CreateVariableHandle(symbol.InstancePath) : 0;
                if (handleSymbol == 0)
                {
                    return null;
                }

                try
                {
                    result = _adsClient.IsConnected ? (byte[])_adsClient.ReadAny(handleSymbol, typeof(byte[]), new[] { symbol.ByteSize }) : null;
                }
                finally
                {
                    // The handle is freed even if the read throws, so none is left open on the
                    // PLC.
                    _adsClient.DeleteVariableHandle(handleSymbol);
                }
            }

            // Each access also checks bus status at once and pushes the next timer tick a full
            // WatchdogBus period away. Scheduled checks therefore run only after WatchdogBus
            // milliseconds without any access.
            if (_timer != null)
            {
                ReadBusStatus(this);
                _timer?.Change(WatchdogBus, WatchdogBus);
            }

            return result;
        }

        /// <summary>
        /// Writes data into the symbol resolved from the attributes; offset matters only when data
        /// differs in length from the symbol. Returns without writing when no handle can be
        /// created.
        /// </summary>
        protected override void WriteProcessDataInternal(IBuslinkObjectAttributes buslinkObjectAttributes, byte[] data, uint offset)
        {
            if (IsInitialized == false)
            {
                throw new NotInitializedException(UniqueID);
            }

            var name = GetSymbolName(buslinkObjectAttributes);
            if (name == null)
            {
                // Reference array '.ProcessData[<index>]' in subdevice not supported from CALREFEN Framework.
                throw new ArgumentException($"Variable '{buslinkObjectAttributes}' not supported by hardware");
            }

            if (buslinkObjectAttributes.ObjectType == BusChannelType && buslinkObjectAttributes.RegisteredComposable == null)
            {
                throw new ArgumentException("Unregistered access to buslink in " + Name);
            }

            var symbol = FindSymbol(name);
            if (symbol == null)
            {
                throw new ArgumentException("Variable '" + name + "' not supported by hardware");
            }

            lock (_adsClientLock)
            {
                var handleSymbol = _adsClient.IsConnected ? _adsClient.CreateVariableHandle(symbol.InstancePath) : 0;
                if (handleSymbol == 0)
                {
                    return;
                }

                try
                {
                    // Partial write: the current bytes are read, data is copied in at offset, and
                    // the whole symbol is written back, all inside the lock. Example: with
                    // ByteSize 4, one byte at offset 2 reads 4 bytes, replaces index 2 and writes
                    // 4 bytes. Array.Copy throws if offset plus the data length exceeds ByteSize.
                    if (symbol.ByteSize != data.Length)
                    {
                        var currentState = (byte[])_adsClient.ReadAny(handleSymbol, typeof(byte[]), new[] { symbol.ByteSize });
                        Array.Copy(data, 0, currentState, offset, data.Length);
                        data = currentState;
                    }

                    if (_adsClient.IsConnected)
                    {
                        _adsClient.WriteAny(handleSymbol, data);
                    }
                }
                finally
                {
                    _adsClient.DeleteVariableHandle(handleSymbol);
                }
            }

            if (_timer != null)
            {
                ReadBusStatus(this);
                _timer?.Change(WatchdogBus, WatchdogBus);
            }
        }

        /// <summary>
        /// Reads a symbol's full byte size through a handle on the given client, or on the
        /// buslink's own client when none is passed. Returns null when the client is disconnected
        /// or no handle is obtained. The shared lock is held even when another client is passed.
        /// </summary>
        protected byte[] ReadSymbol(ISymbol symbol, TcAdsClient adsClient = null)
        {
            lock (_adsClientLock)
            {
                adsClient = adsClient ?? _adsClient;
                byte[] result = null;
                var handleSymbol = adsClient.IsConnected ? adsClient.CreateVariableHandle(symbol.InstancePath) : 0;
                if (handleSymbol != 0)
                {
                    try
                    {
                        if (adsClient.IsConnected)
                        {
                            result =  (byte[])adsClient.ReadAny(handleSymbol, typeof(byte[]), new[] { symbol.ByteSize });
                        }
                    }
                    finally
                    {
                        adsClient.DeleteVariableHandle(handleSymbol);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Linear search over all loaded symbols by exact, case-sensitive instance path. Returns
        /// null when no loader exists or nothing matches.
        /// </summary>
        protected ISymbol FindSymbol(string symbolName)
        {
            var loader = _adsSymbolLoader;
            return loader?.Symbols.FirstOrDefault(x => x.InstancePath == symbolName);
        }

        /// <summary>
        /// Looks up a caller-supplied key in the map and returns null when the key is absent.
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
        /// Replaces the buslink's symbol loader with one built on another client, then rebuilds the
        /// channel map from it. Later FindSymbol calls search that client's symbols.
        /// </summary>
        protected void FillAvailableChannels(List<IBuslinkObjectAttributes> listChannels, TcAdsClient adsClient)
        {
            _adsSymbolLoader = CreateSymbolLoader(adsClient);
            FillAvailableChannels(listChannels);
        }

        /// <summary>
        /// Rebuilds the attribute-to-symbol map from scratch and adds one attribute object per
        /// accepted symbol to listChannels. A symbol is accepted only if it is not an array
        /// element, its path contains a channel type description, and it lies under '.Inputs.' or
        /// '.Outputs.'. EtherCAT terminal and master symbols must also end in their type
        /// description or in one of the known state suffixes.
        /// </summary>
        protected override void FillAvailableChannels(List<IBuslinkObjectAttributes> listChannels)
        {
            _lockDictSymbols.EnterWriteLock();
            try
            {
                _dictSymbols = new Dictionary<string, string>();
                foreach (var symbol in _adsSymbolLoader.Symbols)
                {
                    var symbolName = symbol.InstancePath;
                    // Paths that contain '[' are array elements and are skipped.
                    if (symbolName.Contains("[")) continue;

                    var busLinkObjectAttributes = new BeckhoffBuslinkObjectAttributes
                    {
                        ByteSize = (uint)symbol.ByteSize
                    };

                    // The first enum member, in declaration order, whose description occurs
                    // anywhere in the path sets the type. Order therefore matters when one
                    // description contains another.
                    foreach (var channelType in Enum.GetValues(typeof(BusChannelType)).OfType<BusChannelType>())
                    {
                        if (symbolName.Contains(channelType.ToDescription()))
                        {
                            busLinkObjectAttributes.ObjectType = channelType;
                            break;
                        }
                    }

                    // Symbols whose type is still OBJECT_TYPE_DONTCARE at this point are skipped.
                    if (busLinkObjectAttributes.ObjectType == BusChannelType.OBJECT_TYPE_DONTCARE)
                        continue;

                    // '.Inputs.' is tested first, so a path that contains both segments counts as
                    // an input.
                    if (symbolName.Contains(".Inputs."))
                    {
                        busLinkObjectAttributes.Direction = BusDirection.Input;
                    }
                    else if (symbolName.Contains(".Outputs."))
                    {
                        busLinkObjectAttributes.Direction = BusDirection.Output;
                    }
                    else
                    {
                        continue;
                    }

                    string searchPattern;
                    if (busLinkObjectAttributes.ObjectType == BusChannelType.EtherCAT_Terminal)
                    {
                        searchPattern = $"\\.{BusChannelType.EtherCAT_Terminal.ToDescription()}";
                        // Case-insensitive. A path ending in '<terminal description>.State' gets
                        // StateSubkey; any other path must end exactly with the terminal
                        // description, or it is skipped.
                        if (Regex.Match(symbolName, searchPattern + "\\.State$",
                                        RegexOptions.IgnoreCase).Success == true)
                        {
                            busLinkObjectAttributes.Subkey = StateSubkey;
                        }
                        else
                        {
                            if (Regex.Match(symbolName, searchPattern + "$",
                                            RegexOptions.IgnoreCase).Success != true)
                                continue;
                        }
                    }
                    else if (busLinkObjectAttributes.ObjectType == BusChannelType.EtherCAT_Master)
                    {
                        // Master paths ending in State, ConnState, ECatState or AdsAddress get the
                        // matching subkey. Any other master path must end with the master
                        // description, or it is skipped.
                        searchPattern = $"\\.{BusChannelType.EtherCAT_Master.ToDescription()}";
                        if (Regex.Match(symbolName, searchPattern + "\\.State$",
                                        RegexOptions.IgnoreCase).Success == true)
                        {
                            busLinkObjectAttributes.Subkey = StateSubkey;
                        }
                        else if (Regex.Match(symbolName, searchPattern + "\\.ConnState$",
                                             RegexOptions.IgnoreCase).Success == true)
                        {
                            busLinkObjectAttributes.Subkey = ConnStateSubkey;
                        }
                        else if (Regex.Match(symbolName, searchPattern + "\\.ECatState$",
                                             RegexOptions.IgnoreCase).Success == true)
                        {
                            busLinkObjectAttributes.Subkey = ECatStateSubkey;
                        }
                        else if (Regex.Match(symbolName, searchPattern + "\\.AdsAddress$",
                                             RegexOptions.IgnoreCase).Success == true)
                        {
                            busLinkObjectAttributes.Subkey = AdsAddressSubkey;
                        }
                        else
                        {
                            if (Regex.Match(symbolName, searchPattern + "$", RegexOptions.IgnoreCase).Success != true)
                                continue;
                        }
                    }
                    else
                    {
                        // Other channel types take numbers from the path. For example,
                        // '...Clamp_3...Port_12...' gives ClampNumber 3 and PortNumber 12. Only
                        // the first occurrence of each counts, and a digit run beyond the uint
                        // range makes uint.Parse throw.
                        var match = Regex.Match(symbolName, @"Clamp_\d+", RegexOptions.IgnoreCase);
                        if (match.Success == true)
                        {
                            var array = match.ToString().Split('_');
                            busLinkObjectAttributes.ClampNumber = uint.Parse(array[1]);
                        }

                        match = Regex.Match(symbolName, @"Port_\d+", RegexOptions.IgnoreCase);
                        if (match.Success == true)
                        {
                            var array = match.ToString().Split('_');
                            busLinkObjectAttributes.PortNumber = uint.Parse(array[1]);
                        }
                        // A path ending in '.Ctrl' gets subkey 'Ctrl', so it gets a different map
                        // key from the same clamp and port without that suffix.
                        match = Regex.Match(symbolName, @"\.Ctrl$", RegexOptions.IgnoreCase);
                        if (match.Success == true)
                        {
                            busLinkObjectAttributes.Subkey = "Ctrl";
                        }
                    }

                    // The attribute's string form is the map key, the same key GetSymbolName
                    // builds at access time. If two symbols produce the same key, the whole fill
                    // is aborted with an error naming both.
                    var csvLine = busLinkObjectAttributes.ToString();
                    if (_dictSymbols.ContainsKey(csvLine))
                    {
                        throw new ArgumentException($"Ambiguous symbols '{symbolName}' and '{_dictSymbols[csvLine]}'");
                    }

                    _dictSymbols.Add(csvLine, symbolName);
                    listChannels.Add(busLinkObjectAttributes);
                }
            }
            finally
            {
                _lockDictSymbols.ExitWriteLock();
            }
        }

        /// <summary>
        ///     Get symbol name for a given object
        /// </summary>
        /// <param name="buslinkObjectAttributes">objekt attributes</param>
        /// <returns>symbol name if object founded, else null</returns>
        private string GetSymbolName(IBuslinkObjectAttributes buslinkObjectAttributes)
        {
            // Builds the same ToString key that FillAvailableChannels stored, so a lookup succeeds
            // only when the attributes render identically to an accepted symbol's attributes.
            var csvLine = buslinkObjectAttributes.ToString();

            _lockDictSymbols.EnterReadLock();
            try
            {
                if (_dictSymbols.ContainsKey(csvLine))
                {
                    return _dictSymbols[csvLine];
                }
            }
            finally
            {
                _lockDictSymbols.ExitReadLock();
            }
            return null;
        }

        /// <summary>
        ///     Get content of embedded files
        /// </summary>
        /// <typeparam name="T">Template type (string/byte[])</typeparam>
        /// <param name="sResourceName">File name of embedded file</param>
        /// <returns><typeparamref name="T" /> file content</returns>
        protected static T GetConfigFileAsString<T>(string sResourceName) where T : class

        {
            try
            {
                // Any lookup exception, or a resource whose type is not T, yields null.
                return Beckhoff.ResourceManager.GetObject(sResourceName) as T;
            }
            catch
            {
                return default(T);
            }
            
        }

        public AmsNetId GetAmsNetId()
        {
            if (!AmsNetId.TryParse(IPAddress, out var amsNetId))
            {
                IPAddress += ".1.1";
            }

            if (!AmsNetId.TryParse(IPAddress, out amsNetId))
            {
                // Text that still cannot be parsed after adding the suffix is reported as a
                // composable error.
                throw new Composables.ComposableException(UniqueID, "Invalid AmsNetId".Localize(), Name);
            }

            return amsNetId;
        }

        public AmsAddress GetAmsAddress()
        {
            // Combines the parsed net ID with the fixed task port, 301.
            return new AmsAddress(GetAmsNetId(), _portOfTask);
        }

        /// <summary>
        /// Asks the TwinCAT system service on the target to enter the Reset state. It uses a
        /// separate short-lived client, so the main client's lock and thread are not involved.
        /// Every failure is swallowed, so callers cannot tell whether the reset happened.
        /// </summary>
        protected void ResetTwincat()
        {
            var tcAdsClient = new TcAdsClient();
            var adsClientId = GetAmsNetId();
            try
            {
                tcAdsClient.Connect(adsClientId, AmsPort.SystemService);
                var state = tcAdsClient.ReadState();
                state.AdsState = TwinCAT.Ads.AdsState.Reset;
                tcAdsClient.WriteControl(state);
            }
            catch (Exception) { /* ignored */ }
            finally
            {
                try
                {
                    tcAdsClient.Disconnect();
                }
                catch (Exception) { /* ignored */ }
            }
        }

        /// <summary>
        /// Returns null for status 0. A value defined in T gives a localizable key built from the
        /// member name; for example, a member Timeout gives 'ReceivedBusStatus_Timeout'. Any other
        /// value gives a generic text that carries the number.
        /// </summary>
        protected LocalizableText GetBusErrorMessage<T>(int busStatus)
        {
            if(busStatus == 0)
                return null;

            if (Enum.IsDefined(typeof(T), busStatus))
            {
                return new LocalizableText($"ReceivedBusStatus_{(T) Enum.ToObject(typeof(T), busStatus)}");
            }
            return new LocalizableText("Unknown bus status {0} received!", busStatus);
        }

        protected override void AdvertiseAndCheckInternal(Composables.IComposable composable)
        {
            if(!(composable is IBeckhoffBuslink beckhoffBuslink))
                return;

            if (IPAddress == beckhoffBuslink.IPAddress && IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
            {
                throw new DuplicateObjectException(UniqueID, composable.UniqueID, "Same AMS Net Id".Localize(), Name, composable.Name);
            }
        }
    }
}
