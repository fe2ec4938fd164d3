/*
 * Base for components that connect to an OPC server through OpcService, using a configurable node,
 * server name and refresh rate. PostSubcomponentsInit fetches the event manager and calls Start,
 * which creates the service on a separate MTA thread, forwards its change notifications to
 * DataChanged and calls OnStarted. PreSubcomponentsDeInit calls Stop, which calls OnStopping and
 * disposes the service. Setting a configuration with different values restarts the link. Register,
 * Unregister, Write and Read hold ServiceLock around each service call and need a created service.
 */
using System;
using System.ComponentModel;
using System.Threading;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.IO.OPC;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Babel;

namespace CALREFEN.Toolkit.OPC
{
    /// <summary>
    /// Implementation of IOPCLink interface.
    /// </summary>
    public abstract class OPCLink : ConfigurableBase, IOPCLink
    {
        private static class PropertyNames
        {
            public const string Enabled = "Enabled";
            public const string Netnode = "Netnode";
            public const string ServerName = "Servername";
            public const string RefreshRate = "Refreshrate";
        }
        
        /// <summary>
        /// Wether using OPC is enabled.
        /// </summary>
        [Property(PropertyNames.Enabled, "Enabled", "General", "Wether using OPC is enabled.", false)]
        public bool Enabled { get; set; }
        
        /// <summary>
        /// The netnode (Computername or IP-address) to connect to.
        /// </summary>
        [Property(PropertyNames.Netnode, "Netnode", "General", "The netnode (Computername or IP-address) to connect to.", "")]
        public string Netnode { get; set; }

        /// <summary>
        /// The name of the OPC-server to connect to.
        /// </summary>
        [Property(PropertyNames.ServerName, "Servername", "General", "The name of the OPC-server to connect to.", "QUADAVO.SpectralOPC.1")]
        public string ServerName { get; set; }

        /// <summary>
        /// The refresh interval in which changed tags are received from the OPC-server in milliseconds.
        /// </summary>
        [Property(PropertyNames.RefreshRate, "Refresh rate [ms]", "General", 
            "The refresh interval in which changed tags are received from the OPC-server in milliseconds.", 250)]
        public int RefreshRate { get; set; }

        /// <summary>
        /// The OPC-Service.
        /// </summary>
        public OpcService Service { get; private set; }

        /// <inheritdoc />
        public object ServiceLock { get; private set; }

        /// <inheritdoc />
        public Exception InitException { get; private set; }

        /// <summary>
        /// Event manager for system event notification.
        /// </summary>
        protected IEventManager EventMananger { get; private set; }

        /// <inheritdoc />
        protected OPCLink()
        {
            // One lock object for the link's lifetime, held around every call into Service.
            ServiceLock = new object();
            Name = "OPCLink";
        }

        /// <inheritdoc />
        protected abstract void OnStarted();
        
        /// <inheritdoc />
        protected abstract void OnStopping();

        private void Start()
        {
            // A disabled link creates no service, so Service stays null and OnStarted is not
            // called.
            if (!Enabled)
                return;

            InitException = null;

            // The COM-based service is created on a new MTA thread that is then joined. Creation
            // therefore happens in a multithreaded apartment whatever the caller's apartment is,
            // and Start still blocks until it finishes.
            var thread = new Thread(CreateOPCServiceProc) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
            thread.Join();

            // A creation failure raises this warning in addition to the one raised in
            // CreateOPCServiceProc.
            if (Service == null)
            {
                EventMananger.FireSystemEvent(this, new SystemEvent($"Error starting OPC service {Name}: OPC will be disabled. Check System Settings for correct configuratation.", LogLevel.Warning, Name) { ShowMessageBox = true });
                Logger.Warning(Name, $"Start of {Name} will be skipped, OPC service handle is null!");
                return;
            }

            // Subscribed only after successful creation; Stop removes the subscription before
            // disposing the service.
            Service.PropertyChanged += OnPropertyChanged;

            OnStarted();
        }

        private void Stop()
        {
            // OnStopping runs even when no service exists, for example while the link is disabled.
            OnStopping();

            if (Service == null)
                return;

            try
            {
                Service.PropertyChanged -= OnPropertyChanged;
                Service.Dispose();
                Service = null;
            }
            catch (Exception e)
            {
                EventMananger.FireSystemEvent(this, new SystemEvent("Error occured disabling OPC: " + e.GetLocalizableMessage(), LogLevel.Warning) { ShowMessageBox = true });
                Logger.Write(LogLevel.Warning, DateTime.Now, "OPC", "Exception occured deactivating OPC link: " + e.Message);
            }
        }

        /// <inheritdoc />
        public override void PreSubcomponentsInit()
        {
            
        }

        /// <inheritdoc />
        public override bool PostSubcomponentsInit()
        {
            // The event manager must be set before Start, because both Start and
            // CreateOPCServiceProc report failures through it.
            EventMananger = ServiceLocator.Get<IEventManager>();
            Start();
            return true;
        }
        
        /// <inheritdoc />
        public override void PreSubcomponentsDeInit()
        {
            Stop();
        }

        /// <inheritdoc />
        protected override ConfigurationSection OnGetConfigurationProperties()
        {
            // The snapshot is a new section carrying UniqueID, filled by reflection from this
            // object's current properties.
            var configurationSection = new OPCLinkConfiguration(UniqueID);
            this.CopyPropertiesByReflectionTo(configurationSection, false);
            return configurationSection;
        }

        /// <inheritdoc />
        protected override void OnSetConfigurationProperties(ConfigurationSection configurationSection)
        {
            var castedConfig = configurationSection as OPCLinkConfiguration;
            if (castedConfig == null)
                return;

            // The current settings are captured before the new ones are copied onto this object,
            // so the two can be compared.
            var lastConfiguration = (OPCLinkConfiguration) OnGetConfigurationProperties();
            configurationSection.CopyPropertiesByReflectionTo(this, false);

            // Equality as defined by OPCLinkConfiguration decides whether to restart; identical
            // settings leave the running service untouched.
            if (castedConfig.Equals(lastConfiguration))
                return;

            // Start reads the newly copied settings. Raising RefreshRate from 250 to 500 recreates
            // the service with 500, while setting Enabled to false leaves the link stopped.
            Stop();
            Start();
        }

        /// <inheritdoc />
        public void Register(string tagName, Type type, bool writable = false)
        {
            // The lock keeps the OPCActionQueue worker and direct callers from reaching the
            // service at the same time.
            lock (ServiceLock)
                Service.Register(tagName, type, writable);
        }

        /// <inheritdoc />
        public void Register<TType>(string tagName, bool writable = false)
        {
            Register(tagName, typeof(TType), writable);
        }

        /// <inheritdoc />
        public void Unregister(string tagName)
        {
            lock(ServiceLock)
                Service.Unregister(tagName);
        }

        /// <inheritdoc />
        public void Write(string tagName, object value)
        {
            lock(ServiceLock)
                Service.SetData(tagName, value);
        }

        /// <inheritdoc />
        public object Read(string tagName)
        {
            lock(ServiceLock)
                return Service.GetData(tagName, true);
        }

        /// <inheritdoc />
        public TType Read<TType>(string tagName)
        {
            lock(ServiceLock)
                return Service.GetData<TType>(tagName, true);
        }

        /// <inheritdoc />
        public event EventHandler<EventArgs<string>> DataChanged;

        /// <summary>
        /// Each OpcService property change is re-raised as DataChanged, with the property name as
        /// its argument.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            DataChanged?.Invoke(this, new EventArgs<string>(args.PropertyName));
        }

        /// <summary>
        /// Runs on the MTA thread started by Start and passes a fresh GUID string for each
        /// creation.
        /// </summary>
        private void CreateOPCServiceProc()
        {
            try
            {
                Service = new OpcService(Netnode, ServerName, Guid.NewGuid().ToString())
                {
                    RefreshRate = RefreshRate
                };
            } 
            catch(Exception e)
            {
                // On failure the exception is kept in InitException and reported through the log
                // and a system event, and Start then finds Service null. The message template is
                // localized before its two placeholders are filled with the error text and Name.
                Service = null;
                InitException = e;
                const string errorMessage = "Unable to create OPC server, COM Error Code: {0} The service {1} will be stopped!";
                Logger.Error(this.Name, $"Unable to create OPC Service: {e.Message}. The service will be stopped!");
                EventMananger.FireSystemEvent(this,
                    new SystemEvent(string.Format(errorMessage.Localize(), e.GetLocalizableMessage(), Name), LogLevel.Warning, Name,
                        e) {ShowMessageBox = true});
            }
        }
    }
}
