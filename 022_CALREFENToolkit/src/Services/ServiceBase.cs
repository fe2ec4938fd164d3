/*
 * Provides the start/stop lifecycle, system-event reporting and configuration handling shared by
 * services. Start and StopService use the same lock. Start requires initialisation and DoStart,
 * then calls OnStarting and, only if that succeeds, OnStarted. StopService calls OnStopping,
 * clears IsStarted, calls OnStopped and stores the stop reason as TemporaryUnavailabeMessage.
 * Events go to the event manager, found lazily through the service locator, and applying a
 * configuration starts or stops the service so its running state matches DoStart.
 */
using System;
using System.Threading.Tasks;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;

namespace CALREFEN.Toolkit.Services
{
    public abstract class ServiceBase : ConfigurableBase, IServiceProperties, IIOInterface
    {
        public static class ServiceStopMessages
        {
	        public static LocalizableText ErrCostLimitExceeded = new LocalizableText("ERR_COST_LIMIT_EXCEEDED");
            public static LocalizableText MsgRestartService = new LocalizableText("MSG_RESTART_SERVICE");
            public static LocalizableText ErrDatabaseFullStop = new LocalizableText("ERR_DATABASE_FULL_STOP");
        }

        [Property("DoStart", "Enabled", "General", "Defines whether this service is enabled and will be started by default.", true)]
        public virtual bool DoStart { get; set; }


        private readonly object _startStopSync = new object();
        private IEventManager _eventManager;

        public IEventManager EventManager
        {
            // A null lookup result is not cached, so each read asks the locator again until a
            // manager is found.
            get { return _eventManager ?? (_eventManager = ServiceLocator.TryGet<IEventManager>()); }
            set
            {
                _eventManager = value;
            }
        }

        public bool IsStarted { get; protected set; }
        /// <summary>
        /// True when the service is enabled but not running, e.g. after an error stop or before
        /// Start.
        /// </summary>
        public bool IsTemporaryUnavailable => !IsStarted && DoStart;
        public LocalizableText TemporaryUnavailabeMessage { get; protected set; }

        public virtual bool IsReady => IsInitialized && IsStarted && !IsStopping;

	    protected bool IsStopping { get; set; }

		protected ServiceBase()
        {
            DoStart = true;
        }

        protected static LocalizableText CreateUserFriendlyServiceStopCauseMessage(LocalizableText stopCauseMessage)
        {
            // Produces the given cause followed by a space and the localized restart hint.
            return new LocalizableText("{0} {1}", stopCauseMessage, new LocalizableText((string)ServiceStopMessages.MsgRestartService));
        }

		protected void InvokeSystemEvent(SystemEventArgs args)
		{
			// Skipped silently when no event manager is available.
			EventManager?.Fire("topic://ApplicationController/SystemEvent", this, args);
        }

        protected virtual void InvokeSystemEvent(LogLevel loglevel, string message, params object[] parameters)
        {
            // Uses GetCompleteServiceName as the category; InvokeSystemEventWithCategory lets the
            // caller choose it instead.
            InvokeSystemEvent(new SystemEventArgs(new SystemEvent((string)new LocalizableText(message, parameters), loglevel ) { NeedsAcknowledge = true, Category = GetCompleteServiceName() }));
        }

        public virtual string GetCompleteServiceName()
        {
            return Name;
        }

        public virtual void InvokeSystemEventWithCategory(LogLevel loglevel, string category, string message, params object[] parameters)
        {
            InvokeSystemEvent(new SystemEventArgs(new SystemEvent((string)new LocalizableText(message, parameters), loglevel) { NeedsAcknowledge = true, Category = category }));
        }

        protected void InvokeSystemEventAsync(SystemEventArgs args)
        {
            // Runs on a thread-pool task so the caller doesn't wait for event handlers.
            Task.Factory.StartNew(() => InvokeSystemEvent(args));
        }

        protected void StopService(LocalizableText optionalTemporaryUnavailabilityMessage, bool force = false)
        {
            lock (_startStopSync)
            {
                // Makes repeated or nested stops no-ops, e.g. an error path asking to stop a
                // service that is already stopping.
                if (!IsStarted || IsStopping)
                    return;
                try
                {
                    Logger.Information(Name, $"Stopping service \"{Name}\"...", false);
                    IsStopping = true;
                    OnStopping(force);
                    // Reached only if OnStopping didn't throw; if it did, the error is logged and
                    // the service stays marked as started.
                    IsStarted = false;
                    OnStopped();
                }
                catch (Exception exc)
                {
                    Logger.Error(Name, $"Error while stopping service \"{Name}\": {exc.GetWellFormatedExceptionTree()}");
                }
                finally
                {
                    IsStopping = false;
                    // Stored even when stopping failed; Stop passes null, which clears any earlier
                    // message.
                    TemporaryUnavailabeMessage = optionalTemporaryUnavailabilityMessage;
                }
            }
        }

        protected abstract void OnStarted();

        protected abstract void OnStopping(bool force);

        protected virtual void OnDetachFromEventManager(IEventManager eventManager)
        {
        }

        protected virtual void OnAttachToEventManager(IEventManager eventManager)
        {
        }

        protected virtual bool OnStarting()
        {
            return true;
        }

        protected virtual void OnStopped()
        {
        }

        public virtual void Start()
        {
            lock (_startStopSync)
            {
                try
                {
                    // Thrown inside the try, so like any other start failure it becomes an error
                    // system event instead of reaching the caller.
                    if (!IsInitialized)
                        throw new CALREFEN.Driver.Exceptions.NotInitializedException(UniqueID, "The service cannot be started because it has not been initialized yet.", this.Name);

                    if (IsStarted)
                        return;

                    if (!DoStart)
                        return;

                    Logger.Information(Name, $"Starting service \"{Name}\"...", false);
                    bool success = OnStarting();
                    // A false from OnStarting leaves the service stopped, skips OnStarted and
                    // raises no event.
                    IsStarted = success;

                    if (success)
                        OnStarted();
                }
                catch (Exception exc)
                {
                    IsStarted = false;
                    InvokeSystemEvent(new SystemEventArgs(new SystemEvent((string)new LocalizableText("ERR_START_SERVICE {0} {1}", Name, exc.GetLocalizableMessage()), LogLevel.Error, Name) { NeedsAcknowledge = true }));
                }
            }
        }

        public void Stop()
        {
            StopService(null);
        }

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
            catch (Exception ex)
            {
                // Errors are reported at most once a minute and the rest are swallowed;
                // _lastWriteError starts at DateTime.MinValue, so the first error is always
                // reported.
                if ((CalrefenDateTime.UtcNow - _lastWriteError).TotalMinutes > 1)
                {
                    _lastWriteError = CalrefenDateTime.UtcNow;
                    InvokeSystemEvent(LogLevel.Error, (string)new LocalizableText("ERR_WRITING_DATA_TO_INTERFACE {0}", ex.GetLocalizableMessage()));
                }
            }
        }

        private DateTime _lastWriteError = DateTime.MinValue;

        protected virtual void OnWriteData(object data)
        {
        }

        protected override Configuration.ConfigurationSection OnGetConfigurationProperties()
        {
            // The snapshot records whether the service is running at the moment the section is
            // built.
            ServiceConfigurationSection element = new ServiceConfigurationSection(UniqueID, IsStarted);
            this.CopyPropertiesByReflectionTo(element, false);
            return element;
        }

        protected override void OnSetConfigurationProperties(Configuration.ConfigurationSection configurationSection)
        {
            ServiceConfigurationSection element = configurationSection as ServiceConfigurationSection;
            if (element != null)
            {
                element.CopyPropertiesByReflectionTo( this, false );
            }


            base.OnSetConfigurationProperties(configurationSection);

            // E.g. a section setting DoStart true on a stopped service starts it, one clearing it
            // stops a running service, and an unchanged state does nothing.
            if ( DoStart == IsStarted )
                return;

            if ( DoStart )
                Start();
            else
                Stop();
        }

        public override void PreSubcomponentsInit()
        {
            if (EventManager != null)
            {
                // Registration and the ApplicationControllerInitialized subscription happen only
                // if a manager can be found at init time.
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
                // Undoes what PreSubcomponentsInit set up, then stops the service.
                EventManager.ApplicationControllerInitialized -= OnApplicationControllerInitialized;
                EventManager.Unregister(this);
                OnDetachFromEventManager(EventManager);
            }
            Stop();
        }
    }
}
