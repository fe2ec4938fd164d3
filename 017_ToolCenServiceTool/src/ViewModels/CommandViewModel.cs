/*
 * Wraps one reflected device command for the command tree: it creates the command object on first
 * use, exposes that object's editable properties, and runs it against the current connection as a
 * get or a set. A run copies the edited property values onto the command object and executes it
 * through the connection's server, forwarding command log events to the message list meanwhile. It
 * then reads every property back into a fresh collection and raises OnResultAvailable.
 * InitInstance creates the command object and its property collection together, and the Instance
 * and Properties getters both trigger it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using Tool.CenServiceTool.Commands;
using Tool.CenServiceTool.Localization;

namespace Tool.CenServiceTool.ViewModels
{
    public class CommandViewModel : CommandViewModelBase
    {
        /// <summary>
        /// Each is created on the first read of GetCommand or SetCommand and reused afterwards.
        /// </summary>
        private DelegateCommand getCommand, setCommand;
        private CommandAttribute commandAttribute;
        private bool isRunning;
        /// <summary>
        /// Null until InitInstance runs. After that the same object is kept for the life of this
        /// view model, so values left on it by one run are still there for the next.
        /// </summary>
        private IDeviceCmd instance;
        /// <summary>
        /// Holds the text built by ProcessResults, one "DisplayName: value" line per property.
        /// </summary>
        private object lastResult;
        private PropertyCollection properties;

        public IDeviceCmd Instance
        {
            get
            {
                if (instance == null)
                {
                    InitInstance();
                }

                return instance;
            }
        }

        /// <summary>
        /// The new modifier hides the settable base property, so code holding a
        /// CommandViewModelBase reference reads the base GetCommand, not this lazily built
        /// DelegateCommand.
        /// </summary>
        public new ICommand GetCommand => getCommand ?? (getCommand = new DelegateCommand(RunGet));
        public ICommand SetCommand => setCommand ?? (setCommand = new DelegateCommand(RunSet));

        public PropertyCollection Properties
        {
            get
            {
                // InitInstance makes sure the collection exists before it is returned. After the
                // first call it returns at once.
                InitInstance();
                return properties;
            }
            set => properties = value;
        }

        // info
        public string Name => commandAttribute.Name;
        public string DisplayName => commandAttribute.DisplayName;
        public new string Description => commandAttribute.Description;
        public string Category => commandAttribute.Category;

        public bool IsRunning
        {
            get => isRunning;
            set
            {
                isRunning = value;
                OnPropertyChanged(nameof(IsRunning));
            }
        }


        /// <summary>
        /// Reading this goes through Instance, so it creates the command object if needed.
        /// </summary>
        public bool IsGetCmd => Instance.GetCmdBehaviourPossible;


        public bool IsSetCmd => Instance.SetCmdBehaviourPossible;

        /// <summary>
        /// Until the first run finishes this is an empty string, because Convert.ToString turns the
        /// null field into string.Empty.
        /// </summary>
        public string LastResult => Convert.ToString(lastResult);

        public event EventHandler<PropertyCollection> OnResultAvailable;
        public event EventHandler<PropertyCollection> OnApplyProperties;

        public CommandViewModel(CommandAttribute attribute)
        {
            Caption = attribute.DisplayName;
            commandAttribute = attribute;
        }

        public void RunGet()
        {
            // A get is skipped silently when the command type does not allow get behaviour.
            if (!IsGetCmd) return;
            Run(false);
        }

        public void RunSet()
        {
            Run(true);
        }

        public void Run(bool asSetCommand)
        {
            // With no open connection the run is dropped without a message, and IsRunning is never
            // raised.
            if (!MainWindowViewModel.Current.Connection.ConnectionState)
                return;
                
            IsRunning = true;
            try
            {   
                ConnectionViewModel c = MainWindowViewModel.Current.Connection;
                // Reading Instance here also runs InitInstance, so the properties field exists
                // before ApplyProperties iterates it.
                Instance.DestAddr = c.DeviceAddress;
                Instance.DeviceId = c.DeviceId;
                // Edited values go onto the command before the get/set flag is set and before
                // execution.
                ApplyProperties();
                Instance.IsSetCmd = asSetCommand;
                ActivateLogging();
                // Success needs the server call to return true and the command status to validate.
                // The status check is not evaluated when execution returns false.
                if (c.CentaurusServer.ExecuteCmd(Instance) && Utilities.ValidateCommandStatus(Instance))
                    MainWindowViewModel.Current.Messages.AddMessage("Successful executed command " + this.Name);
                else
                    MainWindowViewModel.Current.Messages.AddMessage("Communication Error: Executing command " + Name);
                IsRunning = false;
                // Results are read back whichever message was written, so a failed run still
                // refreshes the shown properties.
                ProcessResults();
            }
            finally {
                // Unsubscribing in finally stops log forwarding even when execution or result
                // processing throws.
                DeactivateLogging();
                IsRunning = false;
            }
        }

        private void ActivateLogging() {
            // Removing before adding keeps exactly one subscription, even if an earlier run left
            // one in place.
            CenCommandLogger.LogEvent -= OnCmdLog;
            CenCommandLogger.LogEvent += OnCmdLog;
            CenCommandLogger.PrepareLogging();
            // Raises the global log level to verbose, and nothing in this class lowers it again.
            Logger.SetLogLevel(LogLevel.Verbose);
        }

        private void DeactivateLogging() {
            CenCommandLogger.LogEvent -= OnCmdLog;
        }

        void OnCmdLog(object sender, string message) {
            // Rather than adding the message on the calling thread, this queues it onto the
            // application dispatcher at DataBind priority.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind,
                new Action(() => MainWindowViewModel.Current.Messages.AddMessage(message, true)));
        }

        private void ApplyProperties()
        {
            properties.ForEach(p =>
            {
                // set only writable properties
                if (p.IsReadOnly) return;
                object value = p.Value;
                // Each writable value is set on the command object by property name through
                // reflection.
                ReflectionHelper.SetPropertyValue(Instance, p.Name, value);
            });
            // Listeners receive the same collection after its values have been written to the
            // command.
            OnApplyProperties?.Invoke(this, properties);
        }

        private void ProcessResults()
        {
            // Reads current values from the command object itself after execution. This local list
            // shadows the properties field.
            List<PropertyAttribute> properties = PropertyReflector.GetProperties(Instance);
            // A new collection replaces the old one, so values typed before the run give way to
            // those read back.
            Properties = new PropertyCollection();
            StringBuilder sb = new StringBuilder();
            properties.ForEach(p =>
            {
                object value = p.GetValue();
                Property newProperty = new CALREFEN.Common.Data.Property(p.Name, p.PropertyType, value)
                {
                    Category = p.Category,
                    DisplayName = p.DisplayName,
                    IsReadOnly = p.IsReadonly,
                    Description = p.Description
                };

                Properties.Add(newProperty);
                // For example, a property displayed as "Gain" holding 5 appends the line "Gain:
                // 5".
                sb.Append(p.DisplayName).Append(": ").AppendLine(Convert.ToString(value));
            });

            lastResult = sb.ToString();
            MainWindowViewModel.Current.Messages.AddMessage($"LastResult: {lastResult}");
            OnPropertyChanged(nameof(LastResult));
            // CommandsViewModel subscribes to this to rebuild the property grid contents.
            OnResultAvailable?.Invoke(this, Properties);
        }


        private void InitInstance()
        {
            // Repeat calls return here, so the command object is created only once.
            if (instance != null)
                return;

            instance = CommandReflector.CreateCommand(commandAttribute);
            PropertyAttribute[] props = PropertyReflector.GetProperties(commandAttribute.CommandType);
            // Each descriptor is pointed at the new instance, so property reads and writes through
            // the collection reach it.
            props.ForEach(pa => { pa.Target = instance; });
            Properties = PropertyReflector.GetProperties(props);
        }
    }

}
