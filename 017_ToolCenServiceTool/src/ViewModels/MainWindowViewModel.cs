/*
 * A single shared root view model, reached through the static Current, that owns one instance of
 * each tab's view model. Its private constructor takes the shared ConnectionViewModel.Current and
 * creates the other view models once. Other view models reach the connection and the message log
 * through Current, as LampViewModel does. A change of the selected tab is passed by reflection to
 * every public property that implements INotifyingTab. The static SaveSpecificProperties writes
 * descriptor entries to the device inside a lock, update and unlock sequence.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;

using Tool.CenServiceTool.Commands;

using Forms = System.Windows.Forms;
using System.Linq;

using CALREFEN.Common.Data;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Descriptor;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;

namespace Tool.CenServiceTool.ViewModels
{
    public sealed class MainWindowViewModel : ViewModelBase
    {
        private DelegateCommand _refreshCommand;

        public ICommand RefreshCommand
        {
            get
            {
                // Created lazily on first access and then reused.
                if (_refreshCommand == null)
                {
                    _refreshCommand = new DelegateCommand(Refresh);
                }

                return _refreshCommand;
            }
        }

        private static MainWindowViewModel _current;

        /// <summary>
        /// Retrieves the sole instance of MainWindowViewModel
        /// </summary>
        public static MainWindowViewModel Current
        {
            get
            {
                // The instance is created on first access. Later accesses return that same object.
                return _current ?? (_current = new MainWindowViewModel());
            }
        }

        /// <summary>
        /// When set to false, all tabs are disabled.
        /// </summary>
        private bool _tabsEnabled;

        /// <summary>
        /// Backing field for SelectedTabIndex. Its change notification is raised by
        /// SelectTabByIndex, not by the setter.
        /// </summary>
        private ushort selectedTabIndex;

        /// <summary>
        /// Currently selected tab index
        /// </summary>
        public ushort SelectedTabIndex
        {
            get
            {
                return selectedTabIndex;
            }

            set
            {
                // Each assignment notifies the tabs, even when the index did not change.
                selectedTabIndex = value;
                NotifyTabs();
            }
        }

        public bool TopMessageLogVisible
        {
            get
            {
                // Only tab index 9 shows the top message log. NotifyTabs raises this property's
                // change.
                return SelectedTabIndex == 9;
            }
        }

        /// <summary>
        /// Retrieves the instance of ConnectionViewModel
        /// </summary>
        public ConnectionViewModel Connection
        {
            get;
            private set;
        }

        /// <summary>
        /// Retrieves the instance of InfoViewModel
        /// </summary>
        public InfoViewModel Info
        {
            get;
            private set;
        }

        public MessagesViewModel Messages
        {
            get;
            private set;
        }

        /// <summary>
        /// Retrieves the instance of ConfigurationViewModel
        /// </summary>
        public ConfigurationViewModel Configuration
        {
            get;
            private set;
        }

        /// <summary>
        /// Retrieves the instance of SpectrometerViewModel
        /// </summary>
        public SpectrometerViewModel Spectrometer
        {
            get;
            private set;
        }

        /// <summary>
        /// Retrieves the instance of DigitalIoViewModel
        /// </summary>
        public DigitalIoViewModel DigitalIo
        {
            get;
            private set;
        }

        /// <summary>
        /// Retrieves the instance of LampViewModel
        /// </summary>
        public LampViewModel Lamp
        {
            get;
            private set;
        }

        /// <summary>
        /// Retrieves the instance of PeltierViewModel
        /// </summary>
        public PeltierViewModel Peltier
        {
            get;
            private set;
        }

        /// <summary>
        /// Retrieves the instance of MotorViewModel
        /// </summary>
        public MotorViewModel Motor
        {
            get;
            private set;
        }

        /// <summary>
        /// Retrieves the instance of DebugViewModel
        /// </summary>
        public DebugViewModel Debug
        {
            get;
            private set;
        }

        /// <summary>
        /// Retrieves the instance of DownloadViewModel
        /// </summary>
        public DownloadViewModel Download
        {
            get;
            private set;
        }

        /// <summary>
        /// Retrieves the instance of CommandsViewModel
        /// </summary>
        public CommandsViewModel Commands
        {
            get;
            private set;
        }

        public MainWindow Window
        {
            get;
            set;
        }

        /// <summary>
        /// Sets currently selected tab index
        /// </summary>
        /// <param name="index">New tab index</param>
        internal void SelectTabByIndex(ushort index)
        {
            // The setter notifies the tabs but does not raise SelectedTabIndex itself, which is
            // why it is raised here.
            SelectedTabIndex = index;
            OnPropertyChanged("SelectedTabIndex");
        }

        /// <summary>
        /// Refreshes all tool properties from the connected device.
        /// </summary>
        internal void Refresh()
        {
            // Configuration and lamp data are reread only when RefreshCanAddresses returns true.
            // The tabs are notified in either case.
            if (Connection.RefreshCanAddresses())
            {
                Configuration.RefreshAll();
                Lamp.RefreshProperties();
            }

            NotifyTabs();
        }

        /// <summary>
        /// Constructs the current instance of MainWindowViewModel
        /// </summary>
        private MainWindowViewModel()
        {
            // The connection is the shared ConnectionViewModel singleton. Every other child is
            // created here.
            Connection = ConnectionViewModel.Current;
            Messages = new MessagesViewModel();
            Info = new InfoViewModel();
            Configuration = new ConfigurationViewModel();
            Spectrometer = new SpectrometerViewModel();
            DigitalIo = new DigitalIoViewModel();
            Lamp = new LampViewModel();
            Motor = new MotorViewModel();
            Peltier = new PeltierViewModel();
            Debug = new DebugViewModel();
            Commands = new CommandsViewModel();
            Download = new DownloadViewModel();
            // Assigned through the property so the TabsEnabled change notification is raised.
            TabsEnabled = true;
        }

        private void NotifyTabs()
        {
            // Reads every public instance property and keeps the values that implement
            // INotifyingTab. Members such as Window, Messages or RefreshCommand drop out unless
            // they implement it. The static Current is excluded by BindingFlags.Instance. Each
            // remaining tab gets OnTabChanged with "SelectedIndex".
            this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Select((p) => p.GetValue(this) as INotifyingTab)
                .Where((nt) => nt != null).Cast<INotifyingTab>().ToList().ForEach((nvm) =>
                {
                    nvm.OnTabChanged(new PropertyChangedEventArgs("SelectedIndex"));
                });
            OnPropertyChanged("TopMessageLogVisible");

        }

        internal static string ChooseFile(bool open, bool descriptors)
        {
            // When open is true an OpenFileDialog is shown, otherwise a SaveFileDialog.
            Forms.FileDialog dia = (open) ? (Forms.FileDialog)new Forms.OpenFileDialog() : new Forms.SaveFileDialog();

            dia.Title = "Choose File...";
            // Only *.xml files are offered. The descriptors flag changes just the label.
            dia.Filter = (descriptors ? "Descriptor" : "Device Properties") + " files|*.xml";

            var result = dia.ShowDialog();
            
            // Returns an empty string when the dialog is not confirmed with OK, so callers must
            // check for empty.
            return result == Forms.DialogResult.OK ? dia.FileName : string.Empty;
        }

        /// <summary>
        /// When set to false, all tabs are disabled.
        /// </summary>
        public bool TabsEnabled
        {
            get
            {
                return _tabsEnabled;
            }

            set
            {
                _tabsEnabled = value;
                OnPropertyChanged("TabsEnabled");
            }
        }


        /// <summary>
        /// Saves the specific properties to the connected device
        /// </summary>
        /// <param name="propertiesToSave">List of properties to save</param>
        internal static void SaveSpecificProperties(IEnumerable<Property> propertiesToSave)
        {
            if (!Current.Connection.ConnectionState)
            {
                return;
            }

            // Locks data, name, value and unit together before any entry is written.
            var lockCmd = new LockDescriptorCmd
            {
                IsSetCmd = true,
                DestAddr = Current.Connection.DeviceAddress,
                DeviceId = Current.Connection.DeviceId,
                Lock = (byte)(LockFlags.Data | LockFlags.Name | LockFlags.Value | LockFlags.Unit)
            };

            // If locking fails, an unlock with LockFlags.None is sent without checking its result,
            // and no entry is written.
            if (!Current.Connection.CentaurusServer.ExecuteCmd(lockCmd) || !Utilities.ValidateCommandStatus(lockCmd))
            {
                lockCmd.Lock = (byte)LockFlags.None;
                Current.Connection.CentaurusServer.ExecuteCmd(lockCmd);
                Current.Messages.AddMessage("Error: Can not lock descriptor; No data updated");
                return;
            }

            // One command object is reused for every entry.
            var cmd = new DescriptorEntryCmd
            {
                IsSetCmd = true,
                DestAddr = Current.Connection.DeviceAddress,
                DeviceId = Current.Connection.DeviceId
            };

            var saved = 0;
            var notSaved = 0;

            foreach (var p in propertiesToSave)
            {
                var descriptorId = DescriptorConverter.GetDescriptorId(p);
                var entryNumber = DescriptorConverter.GetEntryNumber(p);

                // An entry whose descriptor id or entry number resolves to 0 is skipped and
                // counted as not saved. For example, with 3 properties where one resolves to id 0,
                // at most 2 are saved.
                if (descriptorId == 0 || entryNumber == 0)
                {
                    ++notSaved;

                    continue;
                }

                // One command object is reused for all entries. If assigning the entry throws, the
                // message is logged and the entry counts as not saved, without being sent.
                try
                {
                    cmd.DescriptorId = descriptorId;
                    cmd.EntryNumber = entryNumber;
                    cmd.DescriptorEntry = p;
                }
                catch (Exception e)
                {
                    Current.Messages.AddMessage(CALREFEN.Common.Utility.CalrefenDateTime.Now, e.Message);
                    ++notSaved;

                    continue;
                }

                // An entry counts as saved only when the transfer succeeds and the command status
                // is valid.
                if (Current.Connection.CentaurusServer.ExecuteCmd(cmd) && Utilities.ValidateCommandStatus(cmd))
                {
                    ++saved;
                }
                else
                {
                    ++notSaved;
                }
            }

            // The update is sent even when propertiesToSave is empty or every entry failed.
            var command = new UpdateDescriptorCmd
            {
                DestAddr = Current.Connection.DeviceAddress,
                DeviceId = Current.Connection.DeviceId
            };

            if (!Current.Connection.CentaurusServer.ExecuteCmd(command) || !Utilities.ValidateCommandStatus(command))
            {
                // On update failure the descriptors are unlocked and the method returns before the
                // count message.
                lockCmd.Lock = (byte)LockFlags.None;
                Current.Connection.CentaurusServer.ExecuteCmd(lockCmd);
                Current.Messages.AddMessage("Error: Can not update descriptors on device");
                return;
            }

            // The lock command is reused with no flags to release the lock.
            lockCmd.Lock = (byte)LockFlags.None;

            if (!Current.Connection.CentaurusServer.ExecuteCmd(lockCmd) || !Utilities.ValidateCommandStatus(lockCmd))
            {
                // An unlock failure is logged, but the count message below still follows.
                Current.Messages.AddMessage("Error: Descriptors updated; Can not unlock descriptors");
            }

            // For example, saved 2 and notSaved 1 gives "Info: 2 Descriptor(s) updated; 1
            // Descriptor(s) not updated".
            Current.Messages.AddMessage(notSaved == 0 ? string.Format("Info: {0} Descriptor(s) updated", saved) : string.Format("Info: {0} Descriptor(s) updated; {1} Descriptor(s) not updated", saved, notSaved));
        }
    }
}
