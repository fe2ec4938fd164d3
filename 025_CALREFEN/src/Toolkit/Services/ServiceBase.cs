/*
 * Gives configurable services a shared lifecycle: Start and StopService, serialized by one lock,
 * call the subclass hooks OnStarting, OnStarted, OnStopping and OnStopped and keep IsStarted and
 * IsStopping consistent. During component initialization the service registers with an event
 * manager, resolved lazily from the service locator, and it publishes errors as system events on
 * the application controller topic. Configuration is copied by reflection in both directions, and
 * applying a configuration starts or stops the service so that IsStarted follows DoStart.
 * WriteData forwards data to OnWriteData and reports failures at most once per minute.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Toolkit.Configuration;

namespace CALREFEN.Toolkit.Services
{
    public abstract class ServiceBase : ConfigurableBase, IServiceProperties
    {
        /// <summary>
        /// Appends the localized restart hint to the given stop cause, forming one message from the
        /// two parts.
        /// </summary>
        protected static LocalizableText CreateUserFriendlyServiceStopCauseMessage(LocalizableText stopCauseMessage)
        {
            return new LocalizableText("{0} {1}", stopCauseMessage, new LocalizableText(ServiceStopMessages.MsgRestartService));
        }

        /// <summary>
        /// Localizable stop and restart message keys shared by services.
        /// </summary>
        public static class ServiceStopMessages
        {
            public static LocalizableText ErrCostLimitExceeded = new LocalizableText("ERR_COST_LIMIT_EXCEEDED");
            public static LocalizableText MsgRestartService = new LocalizableText("MSG_RESTART_SERVICE");
            public static LocalizableText ErrDatabaseFullStop = new LocalizableText("ERR_DATABASE_FULL_STOP");
        }

        private IEventManager _eventManager;

        /// <summary>
        /// Ready only after initialization, between a completed start and the beginning of a stop.
        /// </summary>
        public virtual bool IsReady { get { return IsInitialized && IsStarted && !IsStopping; } }
        /// <summary>
        /// Gets or sets a value indicating whether we are in the stopping state (IsStopping == true)
        /// or not (IsStopping == false)
        /// </summary>
        /// <value><c>true</c> if we are in the stopping state; otherwise, <c>false</c>.</value>
        protected bool IsStopping { get; set; }

        protected ServiceBase()
            : base()
        {
            // Services are enabled by default unless configuration sets DoStart to false.
            DoStart = true;
        }



        protected void InvokeSystemEvent(SystemEventArgs args)
        {
            // Without an event manager, system events are dropped.
            if (EventManager == null)
                return;
            EventManager.Fire("topic://ApplicationController/SystemEvent", this, args);
        }

        /// <summary>
        /// Uses the complete service name as the category, unlike InvokeSystemEventWithCategory,
        /// which takes the category from the caller.
        /// </summary>
        protected virtual void InvokeSystemEvent(LogLevel loglevel, string message, params object[] parameters)
        {
            InvokeSystemEvent(
                new SystemEventArgs(new SystemEvent(new LocalizableText(message, parameters), loglevel)
                {
                    NeedsAcknowledge = true,
                    Category = GetCompleteServiceName()
                }));
        }

        public virtual string GetCompleteServiceName()
        {
            return Name;
        }

        public virtual void InvokeSystemEventWithCategory(LogLevel loglevel, string category, string message, params object[] parameters)
        {
            InvokeSystemEvent(
                new SystemEventArgs(new SystemEvent(new LocalizableText(message, parameters), loglevel)
                {
                    NeedsAcknowledge = true,
                    Category = category
                }));
        }

        /// <summary>
        /// Fire-and-forget on the thread pool, so the caller does not wait for event handlers, and
        /// exceptions raised there do not reach the caller.
        /// </summary>
        protected void InvokeSystemEventAsync(SystemEventArgs args)
        {
            Task.Factory.StartNew(() => InvokeSystemEvent(args));
        }

        protected virtual void OnDetachFromEventManager(IEventManager eventManager)
        {
        }

        protected virtual void OnAttachToEventManager(IEventManager eventManager)
        {
        }

        protected abstract void OnStarted();

        #region IIOInterface Members

        protected virtual bool OnStarting()
        {
            return true;
        }

        /// <summary>
        /// Registers with the event manager and subscribes to the controller-initialized event
        /// before subcomponents initialize; PreSubcomponentsDeInit undoes both and then stops the
        /// service.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            if (EventManager != null)
            {
                EventManager.Register(this);
                EventManager.ApplicationControllerInitialized += OnApplicationControllerInitialized;
                OnAttachToEventManager(EventManager);
            }
        }

        private void OnApplicationControllerInitialized(object sender, EventArgs e)
        {
            OnApplicationControllerInitialized();
        }

        protected virtual void OnApplicationControllerInitialized()
        {

        }

        public override bool PostSubcomponentsInit()
        {

            return true;
        }

        public override void PreSubcomponentsDeInit()
        {

            if (EventManager != null)
            {
                EventManager.ApplicationControllerInitialized -= OnApplicationControllerInitialized;
                EventManager.Unregister(this);
                OnDetachFromEventManager(EventManager);
            }

            // The stop runs even when no event manager is available.
            Stop();
        }




        #endregion

        protected abstract void OnStopping(bool force);

        #region IService Members
        /// <summary>
        /// Gets or sets a value indicating whether this service should be started on application startup.
        /// True: The service will be started on application startup (unless the service is broken)
        /// False: The sevice will not be started on application startup (and needs to be started by some other measures)
        /// </summary>
        /// <value><c>true</c> if [start on init]; otherwise, <c>false</c>.</value>
        [Property("DoStart", "Enabled", "General", "Defines whether this service is enabled and will be started by default.", true)]
        public virtual bool DoStart { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IService"/> is started.
        /// </summary>
        /// <value><c>true</c> if started; otherwise, <c>false</c>.</value>
        public bool IsStarted { get; protected set; }

        /// <summary>
        /// A service that is enabled but not running counts as temporarily unavailable, and
        /// TemporaryUnavailabeMessage holds the reason set by the last stop.
        /// </summary>
        public bool IsTemporaryUnavailable { get { return (!IsStarted && DoStart); } }
        public LocalizableText TemporaryUnavailabeMessage { get; protected set; }
        /// <summary>
        /// Shared by Start and StopService so that a start and a stop never interleave; the lock is
        /// reentrant for the same thread.
        /// </summary>
        private readonly object _startStopSync = new object();

        public IEventManager EventManager
        {
            // Resolves the manager on first access and caches it; while the locator returns null,
            // every access tries again.
            get { return _eventManager ?? (_eventManager = ServiceLocator.TryGet<IEventManager>()); }
            set { _eventManager = value; }
        }

        /// <summary>
        /// Starts the service.
        /// </summary>
        public virtual void Start()
        {
            lock (_startStopSync)
            {
                try
                {
                    // The handler below catches this exception, so an uninitialized service
                    // publishes a system event instead of throwing to the caller.
                    if (!IsInitialized)
                        throw new NotInitializedException(UniqueID, "The service cannot be started because it has not been initialized yet.", Name);

                    if (IsStarted)
                        return;

                    // A disabled service is never started here, not even by an explicit call.
                    if (!DoStart)
                        return;

                    Logger.Information(Name, string.Format(@"Starting service ""{0}""...", Name));

                    var succ = OnStarting();
                    // IsStarted follows the result of OnStarting, and OnStarted runs only after a
                    // successful start.
                    IsStarted = succ;
                    if (succ)
                        OnStarted();
                }
                catch (Exception ex)
                {
                    // Any exception from the hooks leaves the service marked as not started and is
                    // reported as an acknowledgeable system event.
                    IsStarted = false;
                    InvokeSystemEvent(new SystemEventArgs(new SystemEvent(new LocalizableText("ERR_START_SERVICE {0} {1}", Name, ex.GetLocalizableMessage()), LogLevel.Error, Name) { NeedsAcknowledge = true }));
                    return;
                }
            }

        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        public void Stop()
        {
            StopService(null);
        }

        protected void StopService(LocalizableText optionalTemporaryUnavailabilityMessage, bool force = false)
        {
            lock (_startStopSync)
            {
                if (!IsStarted)
                    return;

                // Ignores a second stop requested while OnStopping is still running, for example
                // from a hook on the same thread.
                if (IsStopping)
                    return;

                try
                {
                    Logger.Information(Name, string.Format(@"Stopping service ""{0}""...", Name));
                    IsStopping = true;

                    // IsStopping is true here, so IsReady already reports false while the subclass
                    // shuts down.
                    OnStopping(force);


                    //Stop sending system events after the service shut down
                    IsStarted = false;

                    OnStopped();

                }
                catch (Exception ex)
                {
                    // Errors are only logged; if OnStopping threw, IsStarted stays true, because
                    // it is cleared only after OnStopping returns.
                    Logger.Error(Name, string.Format(@"Error while stopping service ""{0}"": {1}", Name, ex.GetWellFormatedExceptionTree()));
                }
                finally
                {
                    IsStopping = false;
                    // Replaced on every stop, so a plain Stop with a null message clears any
                    // earlier reason.
                    TemporaryUnavailabeMessage = optionalTemporaryUnavailabilityMessage;
                }
            }
        }

        protected virtual void OnStopped()
        {
            
        }

        private DateTime _lastWriteError = DateTime.MinValue;
        public void WriteData(object data)
        {
            try
            {
                if (!IsInitialized)
                    throw new InvalidOperationException("The service is not initialized.");

                if (!IsStarted)
                    throw new InvalidOperationException("The service is not started.");

                OnWriteData(data);
            }
            catch (Exception e)
            {
                // _lastWriteError starts at DateTime.MinValue, so the first failure is always
                // reported. Example: failures at 0 s, 30 s and 70 s are reported at 0 s and 70 s
                // only; the others are swallowed.
                if ((DateTime.UtcNow - _lastWriteError).TotalMinutes > 1)
                {
                    _lastWriteError = DateTime.UtcNow;
                    InvokeSystemEvent(LogLevel.Error, "ERR_WRITING_DATA_TO_INTERFACE {0}", e.GetLocalizableMessage());
                }
            }
        }

        protected virtual void OnWriteData(object data) { }


        #endregion

        #region IConfigurable Members

        protected override ConfigurationSection OnGetConfigurationProperties()
        {
            // The section records the ID and the current running state; the public properties are
            // then copied onto it by reflection.
            var config = new ServiceConfigurationSection(UniqueID, IsStarted);
            this.CopyPropertiesByReflectionTo(config);
            return config;
        }

        protected override void OnSetConfigurationProperties(ConfigurationSection configurationSection)
        {
            var config = configurationSection as ServiceConfigurationSection;
            if (config != null)
            {
                config.CopyPropertiesByReflectionTo(this);
            }

            base.OnSetConfigurationProperties(configurationSection);

            // Example: if configuration sets DoStart to false while the service runs, Stop is
            // called; if it sets DoStart to true while the service is stopped, Start is called.
            if (DoStart == IsStarted)
                return;

            if (DoStart)
                Start();
            else
                Stop();
        }
        #endregion
    }
}
