/*
 * Wraps an IControlProvider, serving some of its values from local caches and passing every other
 * call straight through. Names, Name and DisplayName are read once and then kept. Running flags,
 * product descriptions and the full input request list are cached only while at least one handler
 * is attached to the matching event. The first handler subscribes this wrapper to the inner
 * provider's event and discards any old cache. Each inner event then updates or clears the cache
 * before it is forwarded. When the last handler is removed, the wrapper unsubscribes and the
 * getters go back to asking the inner provider directly.
 */
namespace CALREFEN.Toolkit.Control
{
    #region Using Directives

    using CALREFEN.Common;
    using CALREFEN.Math.Calculation;
    using CALREFEN.Toolkit.Product;
    using System.Collections.Generic;

    #endregion

    public class CachingControlProvider : IControlProvider, IMeasurementSystemControlProvider, IInputRequestProvider
    {
        /// <summary>
        /// Filled from the inner provider on first read and never refreshed. A null from the inner
        /// provider is not kept, so the provider is asked again on the next read.
        /// </summary>
        private string[] _cachedNames;

        /// <summary>
        /// Per-name running flags, created on demand and set back to null when the first
        /// IsRunningChanged handler is attached. The dictionary also serves as its own lock object.
        /// </summary>
        private Dictionary<string, bool> _cachedIsRunning;

        /// <summary>
        /// Per-controller product descriptions. A stored null is a valid entry and is returned
        /// without asking the inner provider.
        /// </summary>
        private Dictionary<string, IProductDescription> _cachedProduct;

        /// <summary>
        /// Null means the next GetRequests call made while a handler is attached fetches the list
        /// again.
        /// </summary>
        private InputRequestCollection _cachedInputRequests;

        public string[] Names
        {
            get
            {
                return _cachedNames ?? (_cachedNames = _controlProvider.Names);
            }
        }

        public void RequestStart(string processControllerName)
        {
            _controlProvider.RequestStart(processControllerName);
        }

        public void RequestStop(string name)
        {
            _controlProvider.RequestStop(name);
        }

        public string GetDisplayName(string measurementSystemName)
        {
            return _controlProvider.GetDisplayName(measurementSystemName);
        }

        /// <summary>
        /// Without a handler no change events arrive, so a cached flag could go stale; in that case
        /// the value is fetched on every call.
        /// </summary>
        public bool GetIsRunning(string name)
        {
            if (this.IsRunningChangedImpl == null)
            {
                // The inner provider must also implement IMeasurementSystemControlProvider, or
                // this cast throws InvalidCastException.
                return ((IMeasurementSystemControlProvider)_controlProvider).GetIsRunning(name);
            }
            if (_cachedIsRunning == null)
            {
                _cachedIsRunning = new Dictionary<string, bool>();
            }
            lock (_cachedIsRunning)
            {
                bool running;
                // On a miss the inner provider is asked once and its answer kept. Later changes
                // arrive through OnIsRunningChanged.
                if (!_cachedIsRunning.TryGetValue(name, out running))
                {
                    _cachedIsRunning.Add(name, running = ((IMeasurementSystemControlProvider)_controlProvider).GetIsRunning(name));
                }
                return running;
            }
        }

        public string GetState(string processControllerName)
        {
            return _controlProvider.GetState(processControllerName);
        }

        public IProductDescription GetProductInfo(string processControllerName)
        {
            // Same scheme as GetIsRunning: there is no cache while no ProductChanged handler is
            // attached.
            if (this.ProductChangedImpl == null)
            {
                return _controlProvider.GetProductInfo(processControllerName);
            }
            if (_cachedProduct == null)
            {
                _cachedProduct = new Dictionary<string, IProductDescription>();
            }
            lock (_cachedProduct)
            {
                IProductDescription product;
                if (!_cachedProduct.TryGetValue(processControllerName, out product))
                {
                    _cachedProduct.Add(processControllerName, product = _controlProvider.GetProductInfo(processControllerName));
                }
                return product;
            }
        }

        public IProductDescription[] GetAvailableProducts(string measurementSystemName)
        {
            return _controlProvider.GetAvailableProducts(measurementSystemName);
        }

        public void RequestProductChange(string name, IProductDescription productInfo)
        {
            _controlProvider.RequestProductChange(name, productInfo);
        }

        public bool CanExecuteSampleMeasurement(string processControllerName, string measurementUnitName)
        {
            return _controlProvider.CanExecuteSampleMeasurement(processControllerName, measurementUnitName);
        }

        public List<IResult> ExecuteSampleMeasurement(string processControllerName, string measurementUnitName)
        {
            return _controlProvider.ExecuteSampleMeasurement(processControllerName, measurementUnitName);
        }

        public CALREFEN.Data.AlignmentCalibrationInfo GetAlignmentCalibrationInfo(string processControllerName, string measurementUnitName)
        {
            return _controlProvider.GetAlignmentCalibrationInfo(processControllerName, measurementUnitName);
        }

        public void ExecuteAlignmentCalibration(string processControllerName)
        {
            _controlProvider.ExecuteAlignmentCalibration(processControllerName);
        }

        public CALREFEN.Data.UserCalibrationInfo GetUserCalibrationInfo(string processControllerName, string measurementUnitName)
        {
            return _controlProvider.GetUserCalibrationInfo(processControllerName, measurementUnitName);
        }

        public void ExecuteUserCalibration(string processControllerName, string measurementUnitName)
        {
            _controlProvider.ExecuteUserCalibration(processControllerName, measurementUnitName);
        }

        public event ProcessControllerStartStopEventHandler IsRunningChanged
        {
            add
            {
                // For the first handler only, hook the inner event and drop flags left from an
                // earlier subscription period. Changes made in between were not observed, so those
                // flags may be stale.
                if (this.IsRunningChangedImpl == null)
                {
                    _controlProvider.IsRunningChanged += OnIsRunningChanged;
                    _cachedIsRunning = null;
                }
                this.IsRunningChangedImpl += value;
            }
            remove
            {
                this.IsRunningChangedImpl -= value;
                // Once the last handler is removed, unhook from the inner event so it no longer
                // references this wrapper.
                if (this.IsRunningChangedImpl == null)
                {
                    _controlProvider.IsRunningChanged -= OnIsRunningChanged;
                }
            }
        }

        private event ProcessControllerStartStopEventHandler IsRunningChangedImpl;

        /// <summary>
        /// Writes the reported flag into the cache, adding the name if it is new, before
        /// forwarding. Handlers that call GetIsRunning therefore already see the new value.
        /// </summary>
        private void OnIsRunningChanged(object sender, ProcessControllerStartStopEventArgs args)
        {
            if (_cachedIsRunning != null)
            {
                lock (_cachedIsRunning)
                {
                    _cachedIsRunning[args.ProcessControllerName] = args.IsRunning;
                }
            }
            if (this.IsRunningChangedImpl != null)
            {
                this.IsRunningChangedImpl(sender, args);
            }
        }

        public event ProcessControllerStateChangedEventHandler StateChanged
        {
            add
            {
                // StateChanged has no cache; it is only forwarded, and the inner event is
                // subscribed only while handlers exist.
                if (this.StateChangedImpl == null)
                {
                    _controlProvider.StateChanged += OnStateChanged;
                }
                this.StateChangedImpl += value;
            }
            remove
            {
                this.StateChangedImpl -= value;
                if (this.StateChangedImpl == null)
                {
                    _controlProvider.StateChanged -= OnStateChanged;
                }
            }
        }

        private event ProcessControllerStateChangedEventHandler StateChangedImpl;

        private void OnStateChanged(object sender, ProcessControllerStateChangedEventArgs statechangedeventargs)
        {
            if (this.StateChangedImpl != null)
            {
                this.StateChangedImpl(sender, statechangedeventargs);
            }
        }

        public event ProductChangedEventHandler ProductChanged
        {
            add
            {
                if (this.ProductChangedImpl == null)
                {
                    _controlProvider.ProductChanged += OnProductChanged;
                    _cachedProduct = null;
                }
                this.ProductChangedImpl += value;
            }
            remove
            {
                this.ProductChangedImpl -= value;
                if (this.ProductChangedImpl == null)
                {
                    _controlProvider.ProductChanged -= OnProductChanged;
                }
            }
        }

        private event ProductChangedEventHandler ProductChangedImpl;

        /// <summary>
        /// A change to no product is stored as null rather than removed. GetProductInfo then
        /// returns null for that controller without calling the inner provider.
        /// </summary>
        private void OnProductChanged(object sender, ProductChangeEventArgs args)
        {
            if (_cachedProduct != null)
            {
                lock (_cachedProduct)
                {
                    if (args.Product != null)
                    {
                        _cachedProduct[args.ProcessControllerName] = args.Product.Description;
                    }
                    else
                    {
                        _cachedProduct[args.ProcessControllerName] = null;
                    }
                }
            }
            if (this.ProductChangedImpl != null)
            {
                this.ProductChangedImpl(sender, args);
            }
        }

        public InputRequestCollection GetRequests()
        {
            // The whole request collection is cached only while a handler is attached, until
            // RequestsChanged clears it. The per-group overload is never cached.
            if (this.RequestsChangedImpl == null)
            {
                // The inner provider must also implement IInputRequestProvider, or this cast
                // throws InvalidCastException.
                return ((IInputRequestProvider)_controlProvider).GetRequests();
            }
            return _cachedInputRequests ?? (_cachedInputRequests = ((IInputRequestProvider)_controlProvider).GetRequests());
        }

        public InputRequestCollection GetRequests(string group)
        {
            return ((IInputRequestProvider)_controlProvider).GetRequests(group);
        }

        public void Respond(IInputResponse response)
        {
            _controlProvider.Respond(response);
        }

        public event System.EventHandler RequestsChanged
        {
            add
            {
                if (this.RequestsChangedImpl == null)
                {
                    _controlProvider.RequestsChanged += OnRequestsChanged;
                    // Drop a list left from an earlier subscription period, because changes made
                    // in between were not tracked.
                    _cachedInputRequests = null;
                }
                this.RequestsChangedImpl += value;
            }
            remove
            {
                this.RequestsChangedImpl -= value;
                if (this.RequestsChangedImpl == null)
                {
                    _controlProvider.RequestsChanged -= OnRequestsChanged;
                }
            }
        }

        private event System.EventHandler RequestsChangedImpl;

        private void OnRequestsChanged(object sender, System.EventArgs args)
        {
            // The cache is cleared rather than refetched; the next GetRequests call loads the list
            // again.
            _cachedInputRequests = null;
            if (this.RequestsChangedImpl != null)
            {
                this.RequestsChangedImpl(sender, args);
            }
        }

        private string _cachedName;
        
        public string Name
        {
            // Like Names, kept after the first non-null read and never refreshed.
            get { return _cachedName ?? (_cachedName = _controlProvider.Name); }
        }

        private string _cachedDisplayName;

        public string DisplayName
        {
            get { return _cachedDisplayName ?? (_cachedDisplayName = _controlProvider.DisplayName); }
        }

        /// <summary>
        /// This parameterless overload is never cached.
        /// </summary>
        public bool GetIsRunning()
        {
            return _controlProvider.GetIsRunning();
        }

        /// <summary>
        /// The wrapped provider. Every uncached call and every event subscription goes to it.
        /// </summary>
        private readonly IControlProvider _controlProvider;

        public CachingControlProvider(IControlProvider controlProvider)
        {
            this._controlProvider = controlProvider;
        }

        public event ProductViewChangeEventHandler ProductViewChanged
        {
            add
            {
                // ProductViewChanged is forwarded the same way as StateChanged, with no cache.
                if (this.ProductViewChangedImpl == null)
                {
                    _controlProvider.ProductViewChanged += OnProductViewChanged;
                }
                this.ProductViewChangedImpl += value;
            }
            remove
            {
                this.ProductViewChangedImpl -= value;
                if (this.ProductViewChangedImpl == null)
                {
                    _controlProvider.ProductViewChanged -= OnProductViewChanged;
                }
            }
        }

        private event ProductViewChangeEventHandler ProductViewChangedImpl;

        private void OnProductViewChanged(object sender, ProductViewChangedArgs args)
        {
            if (this.ProductViewChangedImpl != null)
            {
                this.ProductViewChangedImpl(sender, args);
            }
        }
    }
}
